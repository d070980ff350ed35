/*
 * Tests drive the client's handling of server lines by feeding them in through GameFixture's Recv
 * and Feed, running Frames, and then checking World's player list, the Canvas texts and what Sent
 * returns. Each test begins with Fresh, so World state from another test does not carry over. Sent
 * returns the lines written since its last call and empties that buffer; tests call it once before
 * acting so a later Sent holds only the reply under test. One test instead joins a real TcpServer
 * from ServerTests through the menu's connect call.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;
using static GameFixture;

// Issue 4: the client's link to the server and the handlers of the lines the server sends.
public class NetworkTests
{
    /// <summary>
    /// The optional health lets a second sendnew for the same uid carry a changed value, which
    /// shows that the existing player is updated rather than a new one added.
    /// </summary>
    static NewPlayer bob(float health = 1)
    {
        return Human("bob", 2, "u2", Vector3.zero, health);
    }

    // Me with pid 1, and bob (pid 2) as his sendnew made him; the lines sent so far are read.
    static Aplayer with_bob()
    {
        Fresh();
        Recv("pid 1", "sendnew " + bob().ToJson());
        Sent();
        return World.playerlist.Single(p => p.uid == "u2");
    }

    // A text of the Canvas (shown or not).
    internal static string text(string name)
    {
        // Passing true includes inactive objects, so texts on hidden panels are found too. Single
        // throws if no text, or more than one text, has that name.
        return GameObject.Find("Canvas").GetComponentsInChildren<TMP_Text>(true).Single(t => t.gameObject.name == name).text;
    }

    [Fact]
    public void JoinsTheRealServerGetsItsPidAndTheOthersGetItsSendnew()
    {
        int port = ServerTests.Start(out _);
        Fresh();
        // The port a client built for this server connects to.
        typeof(Network).GetField("Port", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, port);
        // other registers first, so it takes pid 1 and alice is expected to get pid 2.
        using (ServerTests.Conn other = new ServerTests.Conn(port)) {
            Assert.Equal("pid 1", other.Say("player bob"));

            // The menu's "connect to server" with a name and the server's address.
            Uistuff ui = UnityEngine.Object.FindObjectOfType<Uistuff>();
            ui.tinput.text = "alice";
            ui.server_ip.text = "127.0.0.1";
            ui.ui_server_connect();
            Assert.True(Until(() => World.get_pid() == 2));
            Frames(2);

            Assert.Equal("lid 1", other.Read());
            // The first line relayed from it (once the server has read it): nothing it queued before it had joined.
            string line = other.Say("echo");
            // The server sends queued lines only after the client writes a line. Echo is therefore
            // repeated, up to 100 times, until something other than the echo reply arrives; that
            // line must be alice's sendnew.
            for (int i = 0; i < 100 && line == "echo back"; i++)
                line = other.Say("echo");
            Assert.StartsWith("sendnew ", line);
            NewPlayer n = NewPlayer.FromJson(line.Substring(8));
            Assert.Equal(("alice", 2, World.get_me().uid), (n.username, n.pid, n.uid));
            World.net_close("test");
        }
    }

    [Fact]
    public void SendnewAddsOrAppliesAPlayerAndSendleaveRemovesIt()
    {
        Fresh();
        Recv("pid 1");
        Sent();
        Recv("sendnew " + bob().ToJson());
        Aplayer p = World.playerlist.Single(x => x.uid == "u2");
        Assert.True(p.isplayer2);
        Assert.Equal(2, p.pid);
        // The newcomer learns of us.
        NewPlayer mine = NewPlayer.FromJson(Sent().Substring(8));
        Assert.Equal((1, World.get_me().uid), (mine.pid, mine.uid));

        Recv("sendnew " + bob(0.5f).ToJson());
        Assert.Equal(2, World.playerlist.Count);
        Assert.Equal(0.5f, p.get_health());
        // Our own sendnew, echoed back, is no newcomer.
        Recv("sendnew " + mine.ToJson());
        Assert.Equal(2, World.playerlist.Count);
        Assert.Equal("", Sent());

        Recv("sendleave " + bob().ToJson());
        // One frame lets bob's GameObject be destroyed, after which Unity's bool conversion of
        // p.go is false.
        Frames(1);
        Assert.Equal(new[] { World.get_me() }, World.playerlist);
        Assert.False(p.go);
    }

    [Fact]
    public void MovesMasksAndKeepalivesReachTheirPlayerAndAnUnknownOneMakesUsAskWho()
    {
        Aplayer p = with_bob();
        // bob's client writes its move where a decimal comma is the custom.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The move is serialised under a comma-decimal culture, and the old culture is restored
        // before the client parses it.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        string move = new Mymove(new Vector3(3, 0, 0), Vector3.zero, Vector2.zero, 2, "u2").ToJson();
        CultureInfo.CurrentCulture = culture;
        Recv("sendmv " + move, "sendin " + new Mymask { mask = 16, pid = 2, uid = "u2" }.ToJson());
        Frames(12);
        // This asks only that bob has moved past 2.5 toward x = 3 after twelve frames, not that he
        // arrived.
        Assert.True(p.get_pos().x > 2.5f);
        Assert.True(p.blocking);
        p.alive = 0;
        Recv("sendkeep " + new Keepalive(1, 2, "u2").ToJson());
        Assert.Equal(Time.time, p.alive);
        Assert.DoesNotContain("sendwho", Sent());

        // Keepalive from pid 7, which no sendnew introduced, so the client answers with sendwho.
        string stranger = "sendkeep " + new Keepalive(1, 7, "u7").ToJson();
        Recv(stranger);
        Assert.Contains("sendwho \n", Sent());
        Recv("sendmv " + new Mymove(Vector3.zero, Vector3.zero, Vector2.zero, 7, "u7").ToJson(), "sendin " + new Mymask { pid = 7, uid = "u7" }.ToJson());
        Assert.DoesNotContain("sendwho", Sent());
        // After 260 frames the same keepalive makes the client ask again.
        Frames(260);
        Sent();
        Recv(stranger);
        Assert.Contains("sendwho \n", Sent());
    }

    [Fact]
    public void ChatShowsVotesAddUpAndANewerVersionWarns()
    {
        Fresh();
        Recv("sendmsg bob: hello all", "sendvote " + new Vote(1, 0, 2).ToJson(), "sendvote " + new Vote(1, 1, 0).ToJson());
        Assert.Contains("bob: hello all", text("Messages"));
        Assert.Equal(new[] { "2", "1", "2" }, new[] { text("num.1"), text("num.2"), text("num.3") });
        Recv("sendversion " + World.get_version());
        string before = text("Messages");
        Recv("sendversion " + (World.get_version() + 2));
        Assert.NotEqual(before, text("Messages"));
        Assert.Contains((World.get_version() + 2).ToString(), text("Messages"));
    }

    [Fact]
    public void ALineSplitOverPacketsIsHandledOnceWholeAndABadLineDoesNotStopTheNext()
    {
        Fresh();
        Feed("sendmsg hel");
        // Each Feed is one raw chunk, so the first line is completed only by the second chunk. The
        // checks below show it is handled once and its fragment never shown.
        Feed("lo there\r\nsendmsg sec");
        Feed("ond\r\n");
        string msgs = text("Messages");
        Assert.Single(msgs.Split('\n'), l => l.Contains("hello there"));
        Assert.Contains("second", msgs);
        Assert.DoesNotContain("hel\n", msgs);
        // Lines ended with "\n" alone, an empty one among them; in the game run here, the same from the local server.
        Feed("sendmsg fourth\n\nsendmsg fifth\n");
        // With islocal set, sendbf delivers straight to the client's own handler; it is reset so
        // later steps use the socket path.
        World.set_islocal(true);
        World.net.sendbf("sendmsg sixth\n\n");
        Frames(1);
        World.set_islocal(false);
        Assert.EndsWith("fourth\nfifth\nsixth", text("Messages"));

        Sent();
        // A malformed sendnew is logged with its payload and answered with a crash line, and the
        // following sendmsg is still handled.
        Recv("sendnew {bad", "sendmsg third");
        Assert.Contains("net: data packet ({bad)", World.log_get());
        Assert.Contains("third", text("Messages"));
        Assert.StartsWith("crash net:", Sent());
    }

    [Fact]
    public void ALoginRecordKeepsItsDataThroughJson()
    {
        hitme2.Login l = hitme2.Login.FromJson(new hitme2.Login("alice", "t1", new[] { 3, 2, 50, 7, 2100 }, true, "ok", "h").ToJson());
        Assert.Equal(("alice", "t1", 3, 2, 50, 7, 2100, true, "ok", "h"), (l.user, l.token, l.played, l.wins, l.gold, l.kills, l.mmr, l.isok, l.info, l.host));
    }

    [Fact]
    public void LogGoesToTheFileLogGetReadsRotateStartsAnewAndACrashGoesToTheServer()
    {
        Fresh();
        World.Log("marker {0}", 42);
        Assert.Contains("marker 42", World.log_get());
        World.Log_rotate();
        Assert.DoesNotContain("marker 42", World.log_get());
        World.Log("after");
        Assert.Contains("after", World.log_get());
        // Rotation starts a new log, but the old text survives in some file of the log directory.
        Assert.Contains("marker 42", string.Concat(Directory.GetFiles(Path.GetDirectoryName(World.getlogfile())).Select(File.ReadAllText)));

        Sent();
        World.crash_log("where:", "boom", "at one\nat two");
        // The newlines in the trace are escaped, so the report goes out as a single line.
        Assert.Equal("crash where: boom\\nat one\\nat two\n", Sent());
    }
}
