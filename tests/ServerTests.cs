using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using gamelink;
using Xunit;

// TcpServer keeps islocal, ismainserver and the crash-mail time in statics, and each run()
// clears lobby_*.log in the working directory: its tests run alone, as all here do (GameFixture.cs).
public class ServerTests
{
    // A real server as Main makes it, on a free loopback port. run() never returns: it runs on a
    // background thread (the threads it starts itself end with the test host).
    internal static int Start(out string logfile)
    {
        int port = GameFixture.FreePort();
        logfile = Path.GetTempFileName();
        TcpServer svr = new TcpServer(port, true, logfile, false, null, null);
        new Thread(svr.run) { IsBackground = true }.Start();
        return port;
    }

    static string ReadLog(string logfile)
    {
        using (FileStream f = new FileStream(logfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            return new StreamReader(f).ReadToEnd();
    }

    // One nc-like client. The server writes a client's queued lines only after that client sends a line.
    internal class Conn : IDisposable
    {
        TcpClient tcp;
        StreamReader r;
        StreamWriter w;
        public Conn(int port)
        {
            for (int i = 0; tcp == null; i++) {
                try { tcp = new TcpClient("127.0.0.1", port); }
                catch (SocketException) when (i < 100) { Thread.Sleep(50); }
            }
            tcp.ReceiveTimeout = 10000;
            r = new StreamReader(tcp.GetStream(), Encoding.ASCII);
            w = new StreamWriter(tcp.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
        }
        public void Send(string line) { w.WriteLine(line); }
        public string Say(string line) { w.WriteLine(line); return r.ReadLine(); }
        public string Read() { return r.ReadLine(); }
        public void Dispose() { tcp.Dispose(); }
    }

    [Fact]
    public void PlayersGetIdsAndSendReachesOnlyTheOthersOfTheirLobby()
    {
        int port = Start(out _);
        using (Conn a = new Conn(port), b = new Conn(port), c = new Conn(port)) {
            Assert.Equal("pid 1", a.Say("player alice"));
            Assert.Equal("lid 1", a.Read());
            Assert.Equal("pid 2", b.Say("player bob"));
            Assert.Equal("lid 1", b.Read());
            Assert.Equal("ok lobby: joined something", c.Say("lobby 7 carol"));
            Assert.Equal("lid 7", c.Say("getlobby"));

            a.Send("send hello");
            Assert.Equal("echo back", a.Say("echo"));
            Assert.Equal("send hello", b.Say("echo"));
            Assert.Equal("echo back", b.Read());
            Assert.Equal("echo back", c.Say("echo"));

            // Joining a lobby that is there already.
            Assert.Equal("ok lobby: joined something", b.Say("lobby 7"));
            c.Send("send hi");
            Assert.Equal("echo back", c.Say("echo"));
            Assert.Equal("send hi", b.Say("echo"));
            Assert.Equal("echo back", a.Say("echo"));
        }
    }

    [Fact]
    public void TwelfthPlayerAndNewlobbyOpenALobbyForThoseWhoComeNext()
    {
        int port = Start(out _);
        List<Conn> cs = new List<Conn>();
        try {
            for (int i = 1; i <= 13; i++) {
                cs.Add(new Conn(port));
                Assert.Equal(i <= 12 ? "pid " + i : "pid 1", cs[i - 1].Say("player p" + i));
                Assert.Equal(i <= 12 ? "lid 1" : "lid 2", cs[i - 1].Read());
            }
            cs[0].Send("newlobby");
            Assert.Equal("lid 1", cs[0].Say("getlobby"));
            cs.Add(new Conn(port));
            Assert.Equal("lid 3", cs[13].Say("getlobby"));
        } finally {
            foreach (Conn c in cs) c.Dispose();
        }
    }

    [Fact]
    public void CommandsAnswerAsWrittenAndGarbageIsLogged()
    {
        int port = Start(out string logfile);
        using (Conn a = new Conn(port)) {
            Assert.Equal("ok total 1 lobby 1 speed 0 lid 1", a.Say("ping"));
            Assert.Equal("ok login: worked", a.Say("login"));
            Assert.Equal("ok join: FATAL ERROR", a.Say("join"));
            Assert.Equal("err lobby failed, lobby not found", a.Say("lobby"));
            Assert.Equal("err lobby failed, lobby not found", a.Say("lobby seven"));
            a.Send("xyzzy 1");
            Assert.Equal("echo back", a.Say("echo"));
            Assert.Contains("We got garbage [xyzzy 1]", ReadLog(logfile));
            // close ends the client: the server hangs up.
            Assert.Null(a.Say("close"));
        }
    }

    [Fact]
    public void AClientMovingBetweenLobbiesWhileOthersSendAndPingDoesNotStopTheServer()
    {
        int port = Start(out _);
        using (Conn a = new Conn(port), b = new Conn(port), c = new Conn(port)) {
            Assert.Equal("ok lobby: joined something", b.Say("lobby 5"));
            Assert.Equal("ok lobby: joined something", c.Say("lobby 5"));
            // a goes to and fro between lobby 5 and lobby 6, then opens lobbies, while b sends in lobby 5 and pings.
            Task mover = Task.Run(() => {
                for (int i = 0; i < 2000; i++)
                    a.Send("lobby " + (5 + i % 2));
                for (int i = 0; i < 100000; i++)
                    a.Send("newlobby");
                for (string l = a.Say("echo"); l != "echo back"; l = a.Read()) { }
            });
            while (!mover.IsCompleted) {
                b.Send("send x");
                Assert.StartsWith("ok total 3 ", b.Say("ping"));
            }
            Assert.True(mover.Wait(30000));
        }
    }

    [Fact]
    public void CrashIsLoggedAndMailedToLocalhost()
    {
        // A tiny SMTP receiver on port 25 (free when run as root, as CI is); without it only the log is checked.
        TcpListener smtp = new TcpListener(IPAddress.Loopback, 25);
        Task<string> mail = null;
        try { smtp.Start(); mail = Task.Run(() => Receive(smtp)); } catch (SocketException) { }
        try {
            int port = Start(out string logfile);
            using (Conn a = new Conn(port)) {
                a.Send("crash boom\\nat line two");
                Assert.Equal("echo back", a.Say("echo"));
            }
            string log = ReadLog(logfile);
            Assert.Contains("crash report crash boom\nat line two", log);
            if (mail != null) {
                Assert.DoesNotContain("Could not send email", log);
                Assert.True(mail.Wait(10000));
                Assert.Contains("RCPT TO:<admin@mail.example>", mail.Result);
                Assert.Contains("Subject: ekr crash report", mail.Result);
            }
        } finally {
            smtp.Stop();
        }
    }

    static string Receive(TcpListener l)
    {
        using (TcpClient c = l.AcceptTcpClient()) {
            StreamReader r = new StreamReader(c.GetStream());
            StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            StringBuilder all = new StringBuilder();
            w.WriteLine("220 localhost");
            // The server never disposes its SmtpClient, so no QUIT comes: the mail ends at ".".
            for (string s; (s = r.ReadLine()) != null; w.WriteLine("250 ok")) {
                all.AppendLine(s);
                if (s.StartsWith("DATA")) {
                    w.WriteLine("354 go on");
                    while ((s = r.ReadLine()) != null && s != ".") all.AppendLine(s);
                    break;
                }
            }
            w.WriteLine("250 ok");
            return all.ToString();
        }
    }
}
