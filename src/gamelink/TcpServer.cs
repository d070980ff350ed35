/*
 * Runs a line-based TCP relay that groups clients into numbered lobbies and forwards each client's
 * "send" lines to the rest of its lobby. run prepares the listener, lobby 1 and a once-a-minute
 * statistics thread. LoopClients then gives every accepted socket a HandleClient thread, which
 * reads lines, hands them to process_cmd and flushes that client's outgoing buffer. Replies never
 * touch sockets directly: send_chan appends to the recipient's tosend string, and the recipient's
 * own loop writes it out. Nested locks go lobbies list, then lobby, then client. Local mode swaps
 * sockets for the getbf and sendbf callbacks and serves one client at a time.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.IO;
using System.Linq;

namespace gamelink
{
    class TcpServer
    {
        /// <summary>
        /// Listening socket, created only outside local mode.
        /// </summary>
        TcpListener _server;
        Boolean _isRunning;
        /// <summary>
        /// Lobby that new connections join and whose pid counter numbers every player; new_lobby
        /// replaces it.
        /// </summary>
        Lobby current ;
        /// <summary>
        /// Count of "player" commands, halved every minute by minute_thread, so it decays instead
        /// of resetting.
        /// </summary>
        float curspeed = 0;
        /// <summary>
        /// Characters received and queued for sending since the last minute report; minute_tasks
        /// resets it together with curmsg and curn.
        /// </summary>
        int curk = 0;
        /// <summary>
        /// Commands received since the last minute report.
        /// </summary>
        int curmsg = 0;
        /// <summary>
        /// Lines received plus lines queued, used as the divisor for the average message size.
        /// </summary>
        int curn = 0;
        int port;
        String logfile;
        /// <summary>
        /// Static because the static logit also checks it.
        /// </summary>
        static bool islocal;
        /// <summary>
        /// CSV log writer; it stays null in local mode, and log skips writing while it is null.
        /// </summary>
        StreamWriter fs;
        /// <summary>
        /// Local-mode source of raw input text, polled by local_getline until it returns something
        /// non-empty.
        /// </summary>
        Func<string> getbf;
        /// <summary>
        /// Local-mode sink that receives a client's whole buffered output in one call.
        /// </summary>
        Action<string> sendbf;
        /// <summary>
        /// Sums clients across lobbies, locking the list first and then each lobby, the same order
        /// used elsewhere.
        /// </summary>
        public int total_users() {
            int total = 0;
            lock (lobbies) {
            foreach (Lobby lobby in lobbies) {
            lock (lobby) {
                total += lobby.clientlist.Count;
            }
            }
            }
            return total;
        }
        /// <summary>
        /// Counts clients whose remote address differs from one fixed address; a client without a
        /// socket has an empty address and so is counted.
        /// </summary>
        public int total_others() {
            int total = 0;
            lock (lobbies) {
                foreach (Lobby lobby in lobbies) {
                    lock (lobby) {
                        foreach (Client cc in lobby.clientlist) {
                            string addy = "";
                            if (cc.tcp != null) {
                                addy = "" + ((IPEndPoint)cc.tcp.Client.RemoteEndPoint).Address;
                            }
                            if (addy != "203.0.113.10") {
                                total ++ ;
                            }
                        }
                    }
                }
            }
            return total;
        }
        /// <summary>
        /// The low bit of mainversion picks the port: odd gives 27223, even gives 27222.
        /// </summary>
        public static int getport() {
            int port = DEFAULT_PORT;
            if ((mainversion & 1) == 1) {
                port = DEFAULT_PORT + 1;
            }
            return port;
        }
        public static int DEFAULT_PORT = 27222;
        /// <summary>
        /// Lobby size at which a client's "player" command opens a new current lobby.
        /// </summary>
        static int LOBBYLIMIT = 12;
        /// <summary>
        /// Only decides whether run prints the listening port.
        /// </summary>
        static bool ismainserver = false;
        static int mainversion;
        /// <summary>
        /// Next id for new_lobby; starting at 1 makes run's first lobby id 1.
        /// </summary>
        int lid = 1;
        /// <summary>
        /// Every live lobby; also the outermost lock, which guards the swap of current and its pid
        /// counter.
        /// </summary>
        List<Lobby> lobbies = new List<Lobby>();
        Thread runthread ;
        DateTime timelast = DateTime.MinValue;
        /// <summary>
        /// Local-mode text taken from getbf but not yet split into lines.
        /// </summary>
        String inque = "";
        /// <summary>
        /// A port of 0 selects DEFAULT_PORT. xislocal and ismain are written to static fields, so
        /// they apply to every instance.
        /// </summary>
        public TcpServer(int port, bool ismain, string logfile, bool xislocal, Func<string> getbf, Action<string> sendbf) {
            this.getbf = getbf;
            this.sendbf = sendbf;
            islocal = xislocal;
            if (port == 0) {
                port = DEFAULT_PORT;
            }
            this.port = port;
            TcpServer.ismainserver = ismain;
            this.logfile = logfile;
        }
        /// <summary>
        /// Runs run on its own thread, since run never returns while serving.
        /// </summary>
        public void detach() {
            runthread = new Thread(run);
            runthread.Start();
        }
        /// <summary>
        /// Truncates the log file and writes a CSV header; later rows come from log, which prefixes
        /// the current time.
        /// </summary>
        public void log_open()
        {
            if (islocal) {
                return ;
            }
            fs = new StreamWriter(logfile, false, System.Text.Encoding.UTF8);
            lock (fs) {
                fs.WriteLine("{0},{1},{2},{3},{4},{5}", "DATE", "Online", "Lobby", "Speed", "Msg/s", "k/s");
            }
        }
        /// <summary>
        /// Earliest gettime value at which the next connection email (last_report) or crash email
        /// (last_crash) may be sent; both start at 0.
        /// </summary>
        static float last_report;
        static float last_crash;

        /// <summary>
        /// Sets up logging, the listener and lobby 1, starts the statistics thread and then blocks
        /// in LoopClients.
        /// </summary>
        public void run()
        {
            if (!islocal) {
            // Per-lobby files from earlier runs are removed because logit only ever appends.
            DirectoryInfo di = new DirectoryInfo("./");
            foreach (FileInfo fi in di.EnumerateFiles("lobby_*.log")) {
                fi.Delete();
            }
            }
            if (ismainserver) {
                Console.WriteLine("Listening on {0}", port);
            }
            if (!islocal) {
            _server = new TcpListener(IPAddress.Any, port);
            _server.Start();
            }
            _isRunning = true;
            if (!islocal) {
            log_open();
            }
            // lid is post-incremented, so this first lobby gets id 1 and the counter moves to 2.
            current  =  new Lobby(lid++);
            lobbies.Add(current);

            // The statistics thread loops forever, independent of _isRunning.
            Thread tt = new Thread(minute_thread);
            tt.Start();

            LoopClients();
        }
        /// <summary>
        /// Drops lobbies that have no clients, except current. current survives even when empty, so
        /// new connections always have a lobby to join.
        /// </summary>
        public void prune_lobbies() {
            List<Lobby> toprune = new List<Lobby>();
            int total = 0;
            lock (lobbies) {
                foreach (Lobby lobby in lobbies) {
                    if (lobby != current) {
                    lock (lobby) {
                    if (lobby.clientlist.Count == 0) {
                        toprune.Add(lobby);
                    }
                    total += lobby.clientlist.Count ;
                    }
                    }
                }
                // Removal happens after the scan because a List cannot change while it is being
                // enumerated.
                foreach (Lobby lobby in toprune) {
                    lobbies.Remove(lobby);
                }
            }
        }
        /// <summary>
        /// Seconds since system start, from TickCount64 milliseconds.
        /// </summary>
        float gettime() {
            return Environment.TickCount64 / 1000f;
        }
        /// <summary>
        /// Emails a lobby summary, either as a connection notice (empty body) or as a crash report
        /// (non-empty body), with a separate throttle for each.
        /// </summary>
        public void report_user(string bodymsg) {
            if (bodymsg.Length > 0) {
                logfmt("crash report {0}",  bodymsg);
            }
            // Notices wait until last_report passes; crash reports ignore that gate and check only
            // last_crash.
            if (last_report > gettime() && bodymsg.Length == 0) {
                Console.WriteLine("Too soon to resend email last={0} time={1}", last_report , gettime()); 
                return ;
            }
            if (last_crash > gettime() && bodymsg.Length != 0) {
                Console.WriteLine("Too soon to resend email lastcrash={0} time={1}", last_crash , gettime()); 
                return ;
            }
            // Any email, crash reports included, holds off the next notice for 3 h = 10800 s: one
            // sent at t = 1000 blocks notices until t = 11800.
            last_report = gettime() + 3*60*60;
            Console.WriteLine("Sending email {0} {1}", last_report , gettime()); 
            try {
                SmtpClient smtp = new SmtpClient("localhost");
                smtp.UseDefaultCredentials =  false ;
                System.Net.NetworkCredential credentials ;
                credentials = new System.Net.NetworkCredential("SMTP_USER", "SMTP_PASSWORD");
                smtp.Credentials = credentials;
                MailAddress fromaddress = new MailAddress("server@mail.example", "Game Server") ;
                MailAddress toaddress = new MailAddress("admin@mail.example", "Server Admin") ;
                MailMessage mail =  new MailMessage(fromaddress, toaddress) ;
                mail.Subject =  "User connected to gamelink" ;
                if (bodymsg.Length > 0) {
                    mail.Subject =  "ekr crash report" ;
                    // Crash reports are also spaced at least 5 min = 300 s apart.
                    last_crash = gettime() + 5*60;
                }
                mail.SubjectEncoding =  System.Text.Encoding.UTF8 ;
                string summary = "";
                // One HTML line per lobby, e.g. "Game 3 Users 5<br>".
                lock (lobbies) {
                    foreach (Lobby lobby in lobbies) {
                        lock (lobby) {
                            summary = summary + String.Format("Game {0} Users {1}<br>\n", lobby.lobbyid, lobby.clientlist.Count);
                        }
                    }
                }
                // The crash text is HTML-encoded so it shows as plain text in the HTML body.
                mail.Body = summary + WebUtility.HtmlEncode(bodymsg);
                mail.BodyEncoding = System.Text.Encoding.UTF8 ;
                mail.IsBodyHtml =  true ;
                smtp.Send(mail);

            } catch (SmtpException se) {
                logfmt("Could not send email {0}", se.Message);
            } catch (Exception se) {
                logfmt("Could not send email {0}", se.Message);
            }
        }
        public void logfmt(String text, params object[] args) {
            log(String.Format(text, args));
        }
        /// <summary>
        /// Halving before each report turns curspeed into a decaying count. 4 players since the
        /// last tick reports 2, and with no new players it then reports 1, 0.5 and so on.
        /// </summary>
        public void minute_thread(){
            while (true){
                curspeed *= 0.5f;
                minute_tasks();
                System.Threading.Thread.Sleep(1000 * 60);
            }
        }
        static int last_tot;
        /// <summary>
        /// Prints and logs per-minute figures, then resets the traffic counters for the next
        /// minute.
        /// </summary>
        public void minute_tasks() {
            int numlobby = 0;
            // Pruning first keeps removed lobbies out of the counts below.
            prune_lobbies();
            int lobbyn = 0;
            int total = total_others();
            Console.WriteLine("Total others {0} was {1} ", total, last_tot);
            int diff = total ;
            last_tot = total;
            lock (lobbies) {
                numlobby = lobbies.Count;
            }
            lock (lobbies) {
                foreach (Lobby lobby in lobbies) {
                    lock (lobby) {
                        Console.WriteLine("Game {0} Users {1}", lobby.lobbyid, lobby.clientlist.Count); 
                    }
                }
            }
            lock (current) {
                    lobbyn = current.clientlist.Count;
            }
            total = total_users();
            // The counters cover about 60 s, so curmsg = 600 prints 10 msg/sec and curk = 120000
            // prints 2 k/sec. msgsize divides by curn + 1, so zero traffic gives 0 instead of a
            // division by zero.
            Console.WriteLine("Total users={0}  active games={1} con/min={2:0.00} msg/sec={3} k/sec={4} lobby={5} msgsize={6}", 
            total , numlobby, curspeed, curmsg/60, curk/60/1000, lobbyn, curk / (curn+ 1));
            // The log row stores curk/60 without the /1000, so the example above logs 2000.
            logfmt("{0},{1},{2},{3},{4},{5}", DateTime.Now.ToString(), total, numlobby, curspeed, curmsg/60, curk/60);
            // Reset after reporting so every minute starts from zero.
            curn = curmsg = curk = 0;
        }
        /// <summary>
        /// Adds each new client to current before handling it; in local mode it serves clients one
        /// after another on this thread.
        /// </summary>
        public void LoopClients()
        {
            if (islocal) {
                while (true) {
                    // A local client has no socket, and when one closes the next is created
                    // straight away.
                    Client cc = new Client(null , current);
                    lock (current) {
                        current.clientlist.Add(cc);
                    }
                    HandleClientLocal(cc);
                }

            }
            while (_isRunning)
            {
                // wait for client connection
                TcpClient newClient = _server.AcceptTcpClient();
                Thread tt = new Thread(HandleClient); 
                // The client joins current at connection time, so it already counts toward
                // LOBBYLIMIT before sending anything.
                Client cclient = new Client(newClient, current);
                lock (current) {
                    current.clientlist.Add(cclient);
                }

                // client found.
                // create a thread to handle communication 
                tt.Start(cclient);
            }

        }
        /// <summary>
        /// Queues the full raw line, command word included, for every other client in the sender's
        /// lobby.
        /// </summary>
        void send_all(Client c, string data) {
            Lobby lobby = c.lobby;
            int sent = 0;
            logit(c, "send_all: {0} {1} [{2}] lid={3}", c.username, c.pid, data, c.lid);
            // Holding the lobby lock keeps membership fixed while queuing; send_chan then takes
            // each recipient's lock inside it.
            lock (lobby) {
                foreach (Client to in lobby.clientlist) {
                    try {
                        if (to != c) {
                            send_chan(to, data);
                        }
                        sent ++;

                    } catch (Exception ce) {
                        // A failure for one recipient is logged and the loop goes on to the rest.
                        logit(c, "Sendall error: {0}",  ce.Message);

                    }
                }
            }

        }
        /// <summary>
        /// Appends one line plus CRLF to the recipient's buffer, which the recipient's own handler
        /// loop writes out.
        /// </summary>
        void send_chan(Client c, string data) {
            curk += data.Length;
            curn++ ;
            lock(c) {
                // Once the buffer holds 50000 or more characters, whole messages are dropped
                // rather than cut, so the buffer can overshoot 50000 by one message.
                if (c.tosend.Length < 50000) {
                    c.tosend = c.tosend + data + "\r\n";
                }
            }
        }
        /// <summary>
        /// Moves the client into the lobby with the given id, creating that lobby if none matches;
        /// it returns true on both paths.
        /// </summary>
        bool set_lobby(Client c, int id) {
            lock (lobbies) {
            foreach (Lobby l in lobbies) {
                logit(c, "Looking for right lobby id={0} lobbyid={1} pid={2}", id, l.lobbyid, l.pid); 
                if (l.lobbyid == id) {
                    // assign right lobby
                    lock (c.lobby) {
                        // Leaving the old lobby first keeps the client from being listed in both.
                        c.lobby.clientlist.Remove(c);
                    }
                    lock (l) {
                        c.lid = id;
                        c.lobby = l;
                        c.lobby.clientlist.Add(c);
                        logit(c, "Assigned this client the the lobby in question..");
                        foreach (Client cc in c.lobby.clientlist) {
                            logit(c, "Clients: {0}",  cc.username);
                        }
                        return true ;
                    }
                }
            }
            // A created lobby takes the requested id directly and leaves lid untouched.
            Lobby ll = new Lobby(id);
            lobbies.Add(ll);
            c.lid = id;
            lock (c.lobby) {
                c.lobby.clientlist.Remove(c);
            }
            c.lobby = ll;
            lock (ll) {
                c.lobby.clientlist.Add(c);
            }
            logit(c, "Assigned this client the the lobby in question and created it. {0}", id);
            foreach (Client cc in c.lobby.clientlist) {
                logit(c, "Clients: {0}",  cc.username);
            }
            return true;
            }
        }
        /// <summary>
        /// Splits one line into tokens and acts on the first. Replies go through send_chan and are
        /// written by the client's handler after this returns.
        /// </summary>
        void process_cmd(Client c, String data) {
            // Updated before the null check, so even an empty read refreshes it.
            c.lastmsg = gettime();
            // Captured before any command runs, so the replies below report the lobby the client
            // was in when the line arrived.
            Lobby lobby = c.lobby;
            char[] splitter = {' ', '\r', '\n'} ;
            if (data == null) {
                return ;
            }
            // "lobby 3 bob" gives ["lobby", "3", "bob"]; doubled spaces produce empty tokens,
            // which shift the positions.
            string [] toks = data.Split(splitter);
            if (toks.Length < 1) {
                return;
            }
            string cmd = toks[0];
            curmsg ++;
            curk += data.Length;
            curn++ ;
            if (cmd == "login") {
                send_chan(c, "ok login: worked");

            } else if (cmd == "crash") {
                // Turns literal backslash-n pairs in the client's text into real line breaks.
                string s = data.Replace("\\n", "\n");

                Console.WriteLine("{0}", s);
                logit(c, "Crash {0}", s);
                report_user(s);

            } else if (cmd == "close") {
                // The handler loop sees this after flushing this pass's output and then ends the
                // session.
                c.closenow = true ;

            } else if (cmd == "echo") {
                send_chan(c, String.Format("echo back")) ;
            } else if (cmd == "ping") {
                int lobbycount;
                lock (current) {
                    lobbycount = current.clientlist.Count ;
                }
                // The lobby count is current's, while lid is the client's own lobby.
                send_chan(c, String.Format("ok total {0} lobby {1} speed {2} lid {3}", total_users() , lobbycount, curspeed, lobby.lobbyid)) ;
            } else if (cmd == "player") {
                int new_pid ;
                lock (lobbies) {
                    curspeed ++;
                    // Numbers come from current's counter, taken under the lobbies lock so
                    // new_lobby cannot swap current midway.
                    new_pid = ++current.pid; 
                }
                // The count includes the caller. With LOBBYLIMIT 12, the 12th member's "player"
                // opens a new current lobby for later connections, while this client stays put and
                // is told the old lid.
                if (lobby.clientlist.Count >= LOBBYLIMIT) {
                    new_lobby();
                }
                send_chan(c, String.Format("pid {0}", new_pid));
                send_chan(c, String.Format("lid {0}", lobby.lobbyid));
                if (toks.Length > 1) {
                    c.username = toks[1]; 
                }
                c.pid = new_pid ;
                c.lid = lobby.lobbyid ;
            } else if (cmd == "getlobby") {
                send_chan(c, String.Format("lid {0}", lobby.lobbyid ));
            } else if (cmd == "newlobby") {
                new_lobby();
            } else if (cmd == "lobby") {
                int newid;
                // set_lobby always returns true, so the error reply means a missing or non-numeric
                // id.
                if (toks.Length > 1 && int.TryParse(toks[1], out newid) && set_lobby(c, newid)) {
                    send_chan(c, "ok lobby: joined something") ;
                } else {
                    send_chan(c, "err lobby failed, lobby not found");
                }
                // An optional third token renames the client whether or not the join succeeded.
                if (toks.Length > 2) {
                    c.username = toks[2]; 
                }
                log(String.Format("Username was set to {0}", c.username));
            } else if (cmd == "join") {
                // Always answers with this fixed text.
                send_chan(c, "ok join: FATAL ERROR") ;
            } else if (cmd.StartsWith("send")) {
                send_all(c, data) ;
            } else {
                // Unknown commands, including empty lines, are only logged.
                log(String.Format("We got garbage [{0}]", data));

            }

        }
        /// <summary>
        /// Later connections join the new lobby; existing members stay where they are.
        /// </summary>
        public void new_lobby() {
            lock (lobbies) {
            current  =  new Lobby(lid++);
            lobbies.Add(current);
            }
        }
        /// <summary>
        /// Writes a time-stamped row to the run log and flushes it at once.
        /// </summary>
        public void log(String str) {
            if (islocal || fs == null) { // islocal is shared: a local server (no log) sees it cleared by the next server
                return ;
            }
            lock (fs) {
                fs.WriteLine("{0},{1}", DateTime.Now.ToString(), str);
                fs.Flush();
            }

        }
        /// <summary>
        /// Appends a time-stamped line to the lobby_&lt;lid&gt;.log file for the client's lobby id,
        /// opening and closing the file on each call.
        /// </summary>
        public static void logit(Client c, string text, params object[] args)
        {
            if (islocal) {
                return ;
            }
            DateTime now = DateTime.Now;
            string logfile = String.Format("lobby_{0}.log", c.lid);
            try
            {
                // Any file error is ignored, so logging never interrupts client handling.
                using (StreamWriter w = File.AppendText(logfile))
                {
                    // hh is the 12-hour clock with no AM/PM marker.
                    w.Write(String.Format("{0} ", now.ToString("hh:mm:ss.fff")));
                    w.WriteLine(String.Format(text, args));
                }
            } catch (Exception xe) {
            }

        }
        /// <summary>
        /// Polls every 10 ms until getbf yields text, then returns the part before the first CR or
        /// LF and drops that single character.
        /// </summary>
        string local_getline()
        {
            while (true) {
                if (inque.Length == 0) {
                    inque = getbf();
                }
                if (inque.Length > 0) {
                    break ;
                }
                Thread.Sleep(10);
            }
            int indx = inque.IndexOfAny("\r\n".ToCharArray());
            string line = inque.Substring(0, indx) ;
            // With CRLF input, "a\r\nb\n" returns "a", then an empty line from the leftover "\n",
            // then "b".
            inque = inque.Substring(indx + 1) ;
            return line;
        }
        /// <summary>
        /// Serves one local client until it sends close, passing each pass's buffered replies to
        /// sendbf.
        /// </summary>
        public void HandleClientLocal(object obj)
        {
            Client client = (Client)obj;
            while (!client.closenow)
            {
                string data = local_getline();
                process_cmd(client, data);

                try {
                    lock (client) {
                        if (client.tosend.Length > 0) {
                            sendbf(client.tosend);
                        }
                        client.tosend = "";
                    }
                } catch (Exception ee) {
                    log(String.Format("send Exception {0}", ee.Message));
                    break;
                }

            }
            // Leaving the lobby lets prune_lobbies drop it once it is empty.
            lock (client.lobby) {
                client.lobby.clientlist.Remove(client);
            }
            client.lobby = null;
        }

        /// <summary>
        /// Serves one socket client on its own thread. It reads lines, runs them through
        /// process_cmd and flushes the client's buffer on each pass, until the peer closes, an
        /// error occurs or close is received.
        /// </summary>
        public void HandleClient(object obj)
        {
            // retrieve client from parameter passed to thread
            Client  client = (Client)obj;
            TcpClient tcpclient = client.tcp;

            // sets two streams
            tcpclient.NoDelay = true ;
            // Reads give up after 30 s, so a silent client's loop still wakes to deliver queued
            // broadcasts at least that often.
            tcpclient.ReceiveTimeout = 30000 ;
            // Both directions use UTF-8 without a byte-order mark.
            StreamWriter sWriter = new StreamWriter(tcpclient.GetStream(), new UTF8Encoding(false));
            StreamReader sReader = new StreamReader(tcpclient.GetStream(), new UTF8Encoding(false));
            // you could use the NetworkStream to read and write, 
            // but there is no forcing flush, even when requested

            Boolean bClientConnected = true;
            String sData = null;

            while (bClientConnected && !client.closenow)
            {
                bool timedout = false;
                try {
                    sData = null ;
                sData = sReader.ReadLine();
                } catch (IOException io) {
                    // A timeout is recognised only by the exception message text; any other IO
                    // error ends the session.
                    if (io.Message.Contains("period of time") || io.Message.Contains("timed out")) {
                        timedout = true;
                    } else {
                    log(String.Format("io Exception {0}", io.Message));
                    break;
                    }
                } catch (Exception ie) {
                log(String.Format("other Exception {0}", ie.Message));
                break;
                }
                // After a timeout no command runs, but the flush below still happens.
                if (!timedout) {
                // ReadLine returns null once the peer has closed the stream.
                if (sData == null) {
                    break;
                }
                // write back

                process_cmd(client, sData);
                }

                try {
                    lock (client) {
                    if (client.tosend.Length > 0) {
                        sWriter.Write(client.tosend);
                        sWriter.Flush();
                    }
                    // Cleared under the same lock that send_chan appends under, so nothing queued
                    // between the write and the clear is lost.
                    client.tosend = "";
                    }
                } catch (Exception se) {
                    log(String.Format("send Exception {0}", se.Message));
                    break;
                }

            }
            // After this removal, member counts and broadcasts no longer include this client.
            lock (client.lobby) {
                client.lobby.clientlist.Remove(client);
            }
            client.lobby = null;
            tcpclient.Close();
        }
    }
}
