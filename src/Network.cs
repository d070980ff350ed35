/*
 * Runs the client side of a newline-delimited text protocol, either over TCP to gamehost or, in
 * local mode, through in-memory strings. Outgoing lines collect in que under a lock. Each Update
 * connects if needed, reads whatever bytes are available, and splits them into lines. process_line
 * dispatches each line by its first word to a World handler. Update then writes the whole queue in
 * one call. A partial line left at the end of a read is kept in lastbf and joined to the next
 * read. An echo command sent every five seconds measures the round trip into World.pingtime.
 */
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Net;
using System.IO;

public class Network : MonoBehaviour {
    /// <summary>
    /// Time the last echo ping was sent; the echo reply turns the elapsed time into milliseconds.
    /// </summary>
    private float ping_start;
    public static int DEFAULT_PORT = 27222;
    /// <summary>
    /// Shared with the static ping method; SetupSocketAsync switches it to DEFAULT_PORT + 1 when
    /// the game version is odd.
    /// </summary>
    static int Port = DEFAULT_PORT;
    public string gamehost = "";
    System.Net.Sockets.TcpClient mySocket;
    System.Net.Sockets.NetworkStream theStream;
    /// <summary>
    /// Outgoing text waiting to be sent. Writers append complete lines, each ending in a newline.
    /// </summary>
    string que = "";
    /// <summary>
    /// Bytes after the last newline of the previous read, prepended to the next read; null when
    /// nothing is pending.
    /// </summary>
    byte[] lastbf;
    /// <summary>
    /// Lobby id reported by the server with the lid command; -1 means none.
    /// </summary>
    int lid = -1;
    /// <summary>
    /// Time of the last received packet. It is set to 0 after a 10-second silence warning so the
    /// warning is not repeated.
    /// </summary>
    float lastpacket = 0;
    static System.IO.StreamWriter fs;
    static float lastnet;

    public void lobby_reset () {
        lid = -1;
    }

    public int lobby_get () {
        // A positive World.teamid takes priority over the lobby id from the server.
        if (World.teamid > 0) { return World.teamid; };
        return lid;
    }

    public void NOTUSEDlobby_set (int lid) {
        this.lid = lid;
    }

    /// <summary>
    /// With echo set, the same line is also dispatched locally as if it had been received.
    /// </summary>
    public void send_cmd (string cmd, string obj, bool echo) {
        string line = string.Format("{0} {1}\n", cmd, obj);
        send_que(line);
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(line);
        if (echo) {
            process_line(bytes, 0, bytes.Length);
        }
    }

    public void send_clear () {
        lock (que) {
            que = "";
        }
    }

    public void send_que (string x) {
        lock (que) {
            que += x;
        }
    }

    void Start () {
    }

    private string inque = "";

    /// <summary>
    /// In local mode this text takes the place of data read from a socket, and Update parses it on
    /// the next frame.
    /// </summary>
    public void sendbf (string bf) {
        lock (inque) {
            inque += bf;
        }
    }

    /// <summary>
    /// Takes and clears the outgoing queue in one locked step, so no line is sent twice or lost
    /// between the read and the clear.
    /// </summary>
    public string getbf () {
        string buf = "";
        lock (que) {
            buf = que;
            que = "";
        }
        return buf;
    }

    /// <summary>
    /// Bytes from index "from" up to "to" are decoded, a carriage return at the end is dropped, and
    /// the line is split at the first space into a command and its argument. A line with no space is
    /// dropped.
    /// </summary>
    void process_line (byte[] inbf, int from, int to) {
        // process a message from the client
        string line = System.Text.Encoding.UTF8.GetString(inbf, from, to - from).TrimEnd('\r');
        int i = line.IndexOf(' ');
        if (i < 0) return;
        string cmd = line.Substring(0, i);
        string obj = line.Substring(i + 1);
        // Each branch parses obj as the named message type and hands it to World. Any parse or
        // handler exception is caught below, so one bad line is logged and the following lines
        // still run.
        try {
            if (cmd == "pid") {
                World.save_pid(int.Parse(obj));
            }
            else if (cmd == "echo") {
                // short message returns coded time as milliseconds
                // we can get milllisecond precision
                World.pingtime = (int)((Time.time - ping_start) * 1000);
            }
            else if (cmd == "lid") {
                lid = int.Parse(obj);
            }
            else if (cmd == "sendmv") {
                World.player_move(Mymove.FromJson(obj));
            }
            else if (cmd == "sendwho") {
                World.resend_me();
            }
            else if (cmd == "sendmisc") {
                World.player_misc(Mymisc.FromJson(obj));
            }
            else if (cmd == "sendmap") {
                World.gotmap(int.Parse(obj));
            }
            else if (cmd == "sendin") {
                World.player_setmask(Mymask.FromJson(obj));
            }
            else if (cmd == "sendmsg") {
                World.Warn("{0}", obj);
            }
            else if (cmd == "sendkeep") {
                World.do_keepalive(Keepalive.FromJson(obj));
            }
            else if (cmd == "sendopen") {
                World.do_open(DoOpen.FromJson(obj));
            }
            else if (cmd == "sendnew") {
                World.do_sendnew(NewPlayer.FromJson(obj));
            }
            else if (cmd == "sendvote") {
                World.getvote(Vote.FromJson(obj));
            }
            else if (cmd == "senddrop") {
                World.do_senddrop(NewDrop.FromJson(obj));
            }
            else if (cmd == "senddropat") {
                World.do_senddropat(NewDrop.FromJson(obj));
            }
            else if (cmd == "sendleave") {
                World.do_sendleave(NewPlayer.FromJson(obj));
            }
            else if (cmd == "sendmmr") {
                World.do_sendmmr(Addmmr.FromJson(obj));
            }
            else if (cmd == "sendpick") {
                World.do_pickup(DoPickup.FromJson(obj));
            }
            else if (cmd == "sendversion") {
                int v = 0;
                // A non-numeric version leaves v at 0 before the check.
                int.TryParse(obj, out v);
                World.check_version(v);
            }
            else if (cmd == "senddestroy") {
                World.do_destroy(DoPickup.FromJson(obj));
            }
            else if (cmd == "sendmode") {
                World.mode.do_mode(SendMode.FromJson(obj));
            }
            else if (cmd == "ok") {
                World.Log("Ignore ok message {0}", obj);
            }
            else if (cmd == "err") {
                World.Warn("Got err {0}", obj);
            }
            else if (cmd == "sendhit") {
                World.do_sendhit(Nhit.FromJson(obj));
            }
            else {
                // Unknown commands are warned about with their length, which makes stray
                // characters visible.
                World.Warn("cmd? {0} len={1} {2}", cmd, cmd.Length, obj);
            }
        }
        catch (Exception e) {
            World.Bigmsg("net: Line Exception - check log");
            World.Log("net: LINE: Exception details {0} {1}", e.Message, e.StackTrace);
            World.Log("net: data packet ({0})", obj);
            World.crash_log("net:", e.Message, e.StackTrace);
        }
    }

    private void process_packet(byte[] inbf, int len) {
        // process data from the server
        lastpacket = Time.time;
        // The Default-encoding strings are used only for logging; lines are decoded as UTF-8 in
        // process_line.
        string s = System.Text.Encoding.Default.GetString(inbf, 0, len);
        World.Log("Packet: {0}", s);
        // but we are probably not really getting whole lines
        if (lastbf != null) {
            // The earlier partial line is placed in front of the new bytes so that a line split
            // across reads is joined again.
            byte[] bf2 = new byte[lastbf.Length + len];
            System.Buffer.BlockCopy(lastbf, 0, bf2, 0, lastbf.Length);
            System.Buffer.BlockCopy(inbf, 0, bf2, lastbf.Length, len);
            inbf = bf2;
            len = bf2.Length;
            s = System.Text.Encoding.Default.GetString(inbf, 0, len);
            World.Log("Packet2: {0}", s);
        }
        // process all the lines we can parse
        int from = 0;
        // Byte 10 is a newline, and each line runs from from up to but not including k. Example: a
        // saved "sendm" followed by "sg hi\npid 3\nlid" dispatches "sendmsg hi" and "pid 3" and
        // keeps "lid" in lastbf.
        for (int k = 0; k < len; k++) {
            if (inbf[k] == 10) {
                process_line(inbf, from, k);
                from = k + 1;
            }
        }
        // save implicit returns and do them next time
        lastbf = null;
        if (from < len) {
            lastbf = new byte[len - from];
            System.Buffer.BlockCopy(inbf, from, lastbf, 0, len - from);
            s = System.Text.Encoding.Default.GetString(lastbf);
            World.Log("Leftover: {0}", s);
        }
    }

    public void begin (string host) {
        gamehost = host;
    }

    /// <summary>
    /// Earliest time another connect attempt may start; a failure moves it 15 seconds ahead and
    /// doreset sets it back to 0.
    /// </summary>
    float try_later = 2;
    /// <summary>
    /// Time the link last opened, read by contime.
    /// </summary>
    static float constart;
    /// <summary>
    /// isopen means the link is usable; isopening means a connect is still in progress, and the
    /// link is only reported open to World when it is false.
    /// </summary>
    bool isopen;
    bool isopening;
    Task connectTask;
    public static float contime () {
        return Time.time - constart;
    }
    static int nwarn = 0;

    void Update () {
        // called every frame
        // net errors will manifest here
        // we accumulate a string of all the outstanding 
        // message(s) and send them all
        // but perhaps we should only do one bufferfull

        lastnet = Time.time; // flag network still working
        // indicate network status with small red star
        Uistuff.ui_setred(!isopen);
        World.set_open(isopen && !isopening);

        // Sends an echo ping every 5 seconds while connected.
        if (isopen && !isopening && Time.time - ping_start > 5) {
            send_cmd("echo", "test", false);
            ping_start = Time.time;
        }
        if (Time.time - lastpacket > 10 && lastpacket > 0) {
            lastpacket = 0;
            World.Log("net: No data 10 seconds? n={0}", nwarn++);
        }
        if (World.can_join_server) {
            // Connection setup is retried every frame until it succeeds, and nothing is read or
            // sent while it is pending.
            if (mySocket == null || !mySocket.Connected || isopening || !isopen) {
                SetupSocketAsync();
                if (isopening) return;
                if (!isopen) return;
            }
        }

        // Local mode never touches a socket: it parses every complete line in inque and returns
        // before the socket read and write.
        if (World.get_islocal()) {
            // running locally (not on server)
            // inque contains the messages, written by sendbf locally
            byte[] bytes2;
            lock (inque) {
                // inque has the state from host
                bytes2 = System.Text.Encoding.UTF8.GetBytes(inque);
                inque = "";
                int from2 = 0;
                for (int k = 0; k < bytes2.Length; k++) {
                    if (bytes2[k] == 10) {
                        process_line(bytes2, from2, k);
                        from2 = k + 1;
                    }
                }
            }
            return;
        }

        // has server sent anything
        if (theStream == null) return;
        // At most 1023 bytes are read per frame. A failure in process_packet is only logged, while
        // a failure of the read itself closes the link.
        try {
            if (theStream.DataAvailable) {
                int inlen;
                const int BUFSIZE = 1024;
                byte[] bytes = new Byte[BUFSIZE + 10];
                inlen = theStream.Read(bytes, 0, BUFSIZE - 1);
                try {
                    process_packet(bytes, inlen);
                } catch (Exception e) {
                    World.Bigmsg("Exception: process_packet");
                    World.Log("net: process_packet {0} {1}", e.Message, e.StackTrace);
                    return;
                }
            }
        } catch (Exception e) {
            World.Bigmsg("net: Exception");
            World.Log("net: Exception reading socket {0} {1}", e.Message, e.StackTrace);
            doclose("reading socket");
            return;
        }

        // send any outstanding output to the server
        lock (que) {
            if (que.Length <= 0) return;
            byte[] bf = System.Text.Encoding.UTF8.GetBytes(que);
            try {
                theStream.Write(bf, 0, bf.Length);
            } catch (Exception e) {
                World.Log("net: Exception writing to network {0}", e.Message);
                doclose("writing");
            }
            que = "";
        }
    }
    /// <summary>
    /// In local mode the close is signalled by queueing a close line instead of closing a socket.
    /// mySocket and lastbf are cleared in every case, so the next connect starts a fresh client and
    /// any partial line is discarded.
    /// </summary>
    public void doclose (string whence) {
        if (isopen) {
            if (World.get_islocal()) {
                send_que(string.Format("close\n"));
            }
            World.Log("net:lcl: Closing socket {0}", whence);
            isopen = false;
            isopening = false;
            if (!World.get_islocal()) {
                if (mySocket != null) {
                    mySocket.Close();
                }
            }
        }
        mySocket = null;
        lastbf = null;
    }

    public void doreset () {
        try_later = 0f;
    }

    /// <summary>
    /// Called from every Update until the link opens; the guards below make repeat calls return
    /// early. In local mode the link is marked open immediately and only the player line is queued.
    /// </summary>
    public async void SetupSocketAsync() {
        if (isopen) return;
        if (World.get_islocal()) {
            // running locally on host prefab
            isopening = false;
            isopen = true;
            constart = Time.time;
            World.Log("net:lcl: Running locally - sending player command");
            send_clear();
            send_que(string.Format("player {0}\n", World.get_me().username));
            isopening = false;
            return;
        }
        if (gamehost.Length == 0) return;
        if (Time.time < try_later) return;
        if (isopening) return;
        if (mySocket == null) {
            mySocket = new System.Net.Sockets.TcpClient();
            // A 1 ms receive timeout affects only blocking reads, and Update reads only after
            // DataAvailable reports data.
            mySocket.ReceiveTimeout = 1;
            mySocket.NoDelay = true;
        }
        // PORT + 1 is server level 1 port
        // which is the original implementation
        // This ensures older binaries still work
        if ((World.get_version() & 1) == 1) {
            Port = DEFAULT_PORT + 1;
        }

        try {
            // resolve dns
            IPAddress[] addresses = Dns.GetHostAddresses(gamehost);
            foreach (var item in addresses) {
                World.Log("net: Host entry3  {0} {1}", gamehost, item.ToString());
            }
            // Try to connect
            IPAddress ipaddr = addresses[0];
            World.Log("net: connecting {0} {1}", ipaddr.ToString(), Port);
            // Set before the await so that calls from later frames return at the isopening check
            // instead of starting a second connect.
            isopening = true;
            await mySocket.ConnectAsync(ipaddr, Port);
            // if connected good
            isopen = true;
            theStream = mySocket.GetStream();
            if (theStream == null) {
                World.Log("net: OPen failed maybe as getstream failed");
                isopen = false;
                isopening = false;
                return;
            }
            constart = Time.time;
            World.Log("net: Network link open ok");
            // Lines queued before the link opened (pid 0 or an old pid) are dropped: the player line goes first.
            send_clear();
            // The lobby line, when there is one, is queued before the player line.
            if (World.teamid > 0) {
                send_que(string.Format("lobby {0}\n", World.teamid));
            }
            send_que(string.Format("player {0}\n", World.get_me().username));
            isopening = false;
        }
        catch (Exception e) { // not connected
            // Any resolve or connect failure closes the socket and blocks reconnects for 15
            // seconds.
            World.Bigmsg("Net3 Retry 15 seconds");
            World.Warn("net: sk3 error: {0}", e.Message);
            try_later = Time.time + 15;
            if (mySocket != null) {
                mySocket.Close();
            }
            doclose("createsocket");
            isopen = false;
            isopening = false;
        }
    }

    /// <summary>
    /// Blocks the caller: it parses host as an IP literal without DNS, sends one ping line and
    /// makes one read of up to 256 bytes with a 4-second timeout. It returns the reply text, or an
    /// empty string on any error.
    /// </summary>
    public static string ping (string host) {
        // called from maingame to ping server
        // to see if we should use the server or local host
        System.Net.Sockets.TcpClient lmySocket;
        lmySocket = new System.Net.Sockets.TcpClient();
        lmySocket.ReceiveTimeout = 4000;
        lmySocket.NoDelay = true;
        try {
            IPAddress ipad = IPAddress.Parse(host);
            lmySocket.Connect(ipad, Port);
            NetworkStream ns = lmySocket.GetStream();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes("ping test\n");
            ns.Write(bytes, 0, bytes.Length);
            byte[] buff = new byte[256];
            int nread = ns.Read(buff, 0, buff.Length);
            var reply = System.Text.Encoding.ASCII.GetString(buff, 0, nread);
            lmySocket.Close();
            return reply;
        }
        catch (Exception ee) {
            World.Warn("Socket error: {0}", ee.Message);
            lmySocket.Close();
            return "";
        }
    }

    private void OnApplicationQuit () {
        if (mySocket != null && mySocket.Connected) {
            mySocket.Close();
        }
    }
}
