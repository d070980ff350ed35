/*
 * Runs a networked game state machine in which one client is master. The master counts a per-mode
 * timer down about once a second in mode_update and broadcasts the mode and counter as a SendMode
 * JSON command. do_mode applies a SendMode to local state, running one-off actions on entry to a
 * mode (lobby setup, map load, player release, scoring) and counter-driven ones such as voting and
 * on-screen countdowns. Most state is static, so the static helpers and the instance share it, and
 * gthis keeps the last instance that ran do_mode so that game_restart can reach it statically.
 * After a game ends, Continue mode blocks all messages until the user presses continue.
 */
using System;
using UnityEngine;

/// <summary>
/// Payload of the sendmode command: the sender's pid, the mode, the seconds left in counter, and
/// text that End shows as its big message.
/// </summary>
public class SendMode
{
    public int pid;
    public Mode.GameMode mode;
    public int counter;

    public string msg;
    /// <summary>
    /// JsonUtility fills the matching public fields, and any field missing from the JSON keeps its
    /// default, so a missing mode reads as Testing.
    /// </summary>
    public static SendMode FromJson(string jsonString)
    {
        return JsonUtility.FromJson<SendMode>(jsonString);
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
    public SendMode(Mode.GameMode mode, int count, int pid, string msg)
    {
        this.pid = pid;
        counter = count;
        this.mode = mode;
        this.msg = msg;

    }
}
public class Mode
{
    // Game Mode Handling

    public enum GameMode
    {
        /// <summary>
        /// JsonUtility writes GameMode as its integer value, so every client must use this same
        /// order; Testing is 0, which is also the starting value of gmode and mmode.
        /// </summary>
        Testing,
        Start,
        Lobby,
        Countdown,
        Starting,
        Play,
        Deathmatch,
        Deathplay,
        End,
        Continue
    }

    /// <summary>
    /// Phase lengths in seconds, since the master decrements mcounter at most once per second; for
    /// example, a normal lobby lasts 60 ticks and the forced or fast lobby lasts 6.
    /// </summary>
    private static int LOBBY_TIME = 60;
    private static int LOBBY_TIME_FAST = 6;
    private static int START_TIME = 15;
    private static int PLAY_TIME = 360;
    private static int END_TIME = 12;
    private static int DEATHMATCH_MAX = 120;

    /// <summary>
    /// gmode is the mode last applied by do_mode; mmode is the mode the master drives in
    /// mode_update, which non-masters copy from incoming messages.
    /// </summary>
    private static GameMode gmode = GameMode.Testing;
    private static GameMode mmode = GameMode.Testing;
    private static float start_time = 0;

    /// <summary>
    /// Time.time of the last applied message or master check; mode_update treats more than 9
    /// seconds without either as a possibly dead master.
    /// </summary>
    private float lastmode;
    private float lastsend;
    private int mode_pid;
    private static bool ismaster;
    /// <summary>
    /// counter is the value from the last applied message; mcounter is the master's own timer,
    /// which non-masters copy from messages.
    /// </summary>
    private static int counter;
    private static int mcounter;
    private GameMode lastgmode;
    private static Mode gthis;
    private static bool done_newlobby;
    /// <summary>
    /// A Time.time deadline for a deferred chest reset that gotmap sets; 0 means no reset is
    /// pending.
    /// </summary>
    private static float needchests;
    private static string killname;
    private static bool isvoting;
    private static int lastalive;
    public bool isforce;
    /// <summary>
    /// Stops mode_send from broadcasting more than once until it is cleared, which happens on each
    /// master tick and on the forced-start path.
    /// </summary>
    private bool sent;
    private static bool is_tag;
    private static bool needmap;
    private bool needs_restart;
    /// <summary>
    /// Real-player count from the previous master tick, used to detect newly joined players.
    /// </summary>
    private int lastnreal;


    public static void set_mcounter(int n)
    {
        mcounter = n;
    }
    /// <summary>
    /// True only for Starting, Play, Deathmatch and Deathplay.
    /// </summary>
    public static bool game_islive()
    {
        if (gmode == GameMode.Testing)
            return false;
        if (gmode == GameMode.Lobby)
            return false;
        if (gmode == GameMode.Countdown)
            return false;
        if (gmode == GameMode.End)
            return false;
        if (gmode == GameMode.Continue)
            return false;
        if (gmode == GameMode.Start)
            return false;
        return true;
    }

    /// <summary>
    /// Seconds since do_mode entered Play and set start_time; 0 in every other mode.
    /// </summary>
    public static float game_time()
    {
        if (gmode != GameMode.Play)
            return 0;
        return Time.time - start_time;
    }

    public static GameMode gamemode()
    {
        return gmode;
    }

    public static bool istag()
    {
        return is_tag;
    }

    public static void reset()
    {
        is_tag = false;
    }

    public static void set_rob(string uid)
    {
        is_tag = true;
        World.set_rob(uid);

    }
    public static void everyone_kill(string k)
    {
        killname = k;
    }

    public static int gamecounter()
    {
        return counter;
    }

    /// <summary>
    /// Only the client whose own pid equals pid becomes master, and every other client merely
    /// records mode_pid. A pid of 0, which choose_master passes when no player qualifies, makes
    /// nobody master unless World.get_pid() is also 0.
    /// </summary>
    public void set_master(int pid)
    {
        mode_pid = pid;
        ismaster = false;
        if (pid == World.get_pid())
            ismaster = true;

        World.Log("master: set master pid {0} me={1} ismaster={2}", pid, World.get_pid(), ismaster);
    }

    /// <summary>
    /// Picks the highest pid among players that are not robots, reported within the last 20
    /// seconds, have a username not starting with "Load" and have health above zero. It returns
    /// early if this client is already master, heard a message under 3 seconds ago, the world isn't
    /// open, or the network connection is under 3 seconds old. Example: qualifying pids 4, 7 and 12
    /// give 12.
    /// </summary>
    public void choose_master()
    {
        int mybest = 0;
        int np = 0;
        string bestuser = "";
        if (ismaster)
            return;

        World.Log("mode: Choose master ismaster={0} lastmsg={1} isopen={2} contime={3} ", ismaster, Time.time - lastmode,
            World.is_open(), Network.contime());

        if (Time.time - lastmode < 3)
            return;

        if (!World.is_open())
            return;
        if (Network.contime() < 3)
            return;

        foreach (Aplayer p in World.playerlist)
        {
            // ignore clients who havent sent any updates in a while
            if (Time.time - p.alive >= 20)
                continue;
            if (p.isrobot)
                continue;
            if (p.username.StartsWith("Load"))
                continue;
            if (p.get_health() <= 0)
                continue;
            // The strict comparison keeps the first of equal pids; with no qualifying players
            // mybest stays 0.
            if (mybest < p.pid)
            {
                mybest = p.pid;
                bestuser = p.username;
            }

            np++;
        }

        World.Log("choose_master: best {0} np {1} mypid {2} bestuser {3}", mybest, np, World.get_pid(), bestuser);

        set_master(mybest);
    }

    public static void setup_lobby()
    {
        World.Killmsg("");
        World.load_lobby();
        World.set_ghost(false);
        World.players_reset();
        World.player_release();
        World.reset_voting();
        killname = "";
        // Resetting lastalive to 0 keeps tell_nalive from warning on its first check of the next
        // game.
        lastalive = 0;
    }

    /// <summary>
    /// When rob died, record_winloss receives true exactly for players who were not rob; otherwise
    /// it receives true exactly for the rob player.
    /// </summary>
    public void score_win_loss()
    {
        if (World.rob_died())
        {
            World.record_winloss(!World.get_me().isrob);
            return;
        }


        World.record_winloss(World.get_me().isrob);
    }

    /// <summary>
    /// Chooses the end text: rob's death takes priority over everyone being stuck, and any other
    /// ending falls back to a fixed text. It also clears the kill message on every call.
    /// </summary>
    public string gameendmsg()
    {
        string kname = killname;
        World.Killmsg("");
        if (World.rob_died())
        {
            return string.Format("Everyone killed {0}", killname);
        }

        if (World.everyone_stuck())
        {
            return string.Format("{0} killed everyone", kname);
        }

        return "Unexplained ending";
    }

    /// <summary>
    /// Runs only for the rob player and warns how many kills remain each time the alive count
    /// drops. Example: lastalive 5 and nalive 4 warn "Kill 3 more players". The first check only
    /// records lastalive, and nalive 1 gives no warning.
    /// </summary>
    void tell_nalive()
    {
        if (World.get_me().isrob)
        {
            int nalive = World.nalive();
            if (nalive > 1 && nalive < lastalive && lastalive != 0)
            {
                World.Warn("Kill {0} more players", nalive - 1);
            }
            lastalive = nalive;
        }
    }

    /// <summary>
    /// Applies one mode message: it filters the message by Continue state and master conflicts,
    /// stores the mode and counter, then runs the per-mode switch. Inside the switch, the gmode !=
    /// lastgmode tests run entry actions once, and the counter tests run on each message.
    /// </summary>
    public void do_mode(SendMode sm)
    {
        gthis = this;
        World.Log("mode:lcl {0} Count={1} {2} ismaster={3} mypid={4} sm.pid={5}", sm.mode, sm.counter, sm.msg, ismaster,
            World.get_pid(),sm.pid);

        // While waiting for the continue press, every message is dropped, including mode changes
        // from the current master.
        if (gmode== GameMode.Continue)
        {
            // We are in continue mode , so just ignore this
            World.Log("Waiting for user to press continue");
            
            return;
            
        }
        
        
        // When two clients both act as master, the one with the lower pid wins. This master steps
        // down for a lower-pid sender whose mode is not Start; for a Start from such a sender it
        // only redirects mmode and stays master. A sender with an equal or higher pid, or a local
        // pid of 0 or less, is ignored entirely.
        if (ismaster && sm.pid != World.get_pid())
        {
            World.Log("mode: choose: msg from another master: {0} theirpid={1} mypid={2}", sm.mode, sm.pid,
                World.get_pid());
            {
                if (sm.pid < World.get_pid() && World.get_pid() > 0)
                {
                    if (sm.mode != GameMode.Start)
                    {
                        World.Log("master: choose: Wrong master, other one wins, mode set to {0}", sm.mode);
                        ismaster = false;
                    }
                    else
                    {
                        mmode = sm.mode;
                        World.Log("master: choose:  Other server asked us to change to mode {0}", sm.mode);
                    }
                }
                else
                {
                    World.Log(
                        "master: choose: Other server should stop being master - ignoring it's demands...");
                    return;
                }
            }
        }

        // Applying a message counts as hearing from a master, which restarts the 9-second silence
        // check in mode_update.
        lastmode = Time.time;
        gmode = sm.mode;


        World.Log("SET2 gmode = {0} counter {1}", gmode, sm.counter);
        if (gmode != lastgmode)
        {
            World.Log("gmode changed to {0} from {1}", gmode, lastgmode);
            // A client going straight from Testing to Play has joined mid-game, so needmap makes
            // gotmap load the map when it arrives.
            if (gmode == GameMode.Play && (lastgmode == GameMode.Testing))
            {
                World.Log("gmode: this user has joined partway through the game");
                needmap = true;
                if (gmode == GameMode.Countdown && sm.counter < 7)
                {
                    World.create_pedistals();
                }
            }
        }


        // The master keeps its own mmode and mcounter, so messages never overwrite the timer it
        // counts down in mode_update.
        if (!ismaster)
        {
            mmode = sm.mode;
            mcounter = sm.counter;
        }

        counter = sm.counter;
        switch (sm.mode)
        {
            case GameMode.Start:
                if (ismaster)
                {
                    // The master answers a Start message by opening a lobby of LOBBY_TIME_FAST, 6
                    // seconds.
                    mode_send(GameMode.Lobby, LOBBY_TIME_FAST, "Lobby");
                }

                break;
            case GameMode.Lobby:
                // Lobby always turns tag mode back on, while the lobby setup and the waiting
                // message run only on entry.
                set_tag(true);
                if (gmode != lastgmode)
                {
                    World.Log("Loading Lobby... NOW, lastmode {0}", lastgmode);
                    setup_lobby();
                    World.Bigmsg("Waiting for players to join...");
                }

                // Voting is switched on once while the counter is between 57 and 4, and switched
                // off when it reaches 2.
                if ((sm.counter < LOBBY_TIME - 2) && sm.counter > 3)
                {
                    if (!isvoting)
                    {
                        World.enable_voting(true);
                    }

                    isvoting = true;
                }

                if (sm.counter < 10)
                {
                    World.BigmsgFast("Lobby ending {0} seconds", sm.counter);
                }

                if (sm.counter == 2 && isvoting)
                {
                    World.enable_voting(false);
                    isvoting = false;
                }


                break;
            case GameMode.Countdown:
                // Entering Countdown closes any open vote and starts the map load; at counter 7
                // pedestals are built even if the load is still running, which only triggers a
                // warning.
                if (isvoting)
                {
                    World.enable_voting(false);

                    isvoting = false;
                }

                if (gmode != lastgmode)
                {
                    World.Log("mode: Loading map");
                    World.load_map1();
                }

                if (sm.counter == 7)
                {
                    if (World.load_running())
                    {
                        // map load has failed
                        World.Warn("MAP NOT LOADED IN TIME");
                    }

                    World.create_pedistals();
                }

                // Chests are reset on every Countdown message, which also cancels any deferred
                // reset.
                World.reset_chests();
                needchests = 0;

                // Shown at counters 4 to 0 and at multiples of 10; for example, 15 and 12 stay
                // silent and 10 is shown.
                if (sm.counter < 5 || (sm.counter % 10) == 0)
                {
                    World.BigmsgFast("Starting in {0} seconds", sm.counter);
                }

                break;
            case GameMode.Play:
                // Performs the chest reset that gotmap deferred, on the first Play message at
                // least 2 seconds after the map arrived.
                if (needchests > 0 && needchests < Time.time)
                {
                    World.reset_chests();
                    needchests = 0;
                }


                if (gmode != lastgmode)
                {
                    // start_time anchors game_time and the 20-second reminder below.
                    start_time = Time.time;
                    World.play_sound(Clips.Heal);
                    if (is_tag)
                    {
                        World.Bigmsg("*Everyone Kill {0}", killname);
                        World.Killmsg("Kill {0}", killname);
                    }
                    else
                    {
                        World.Bigmsg("PLAYERS released");
                    }

                    World.players_reset();
                    World.player_release();
                    World.robot_startgame();
                }

                // The cast truncates, so any message received while the elapsed time is between 20
                // and 21 seconds repeats the kill target.
                if ((int)(Time.time - start_time) == 20)
                {
                    if (is_tag)
                    {
                        World.Bigmsg("*Everyone Kill {0}", killname);
                        World.Killmsg("Kill {0}", killname);
                    }
                }

                // Uses mcounter, the master timer, so announcements appear at 100, 80, 60, 40, 20
                // and 0, and also at 9, 6 and 3. At 0 both tests hold and the message is shown
                // twice.
                if (mcounter < 120 && (mcounter % 20) == 0)
                {
                    World.Bigmsg("Timelimit {0} sec", mcounter);
                }

                if (mcounter < 10 && (mcounter % 3) == 0)
                {
                    World.Bigmsg("Timelimit {0} sec", mcounter);
                }

                tell_nalive();
                break;
            case GameMode.Deathmatch:
                if (sm.counter < 9 || (sm.counter % 10) == 0)
                {
                    World.Bigmsg("Deathmatch Starting in {0} seconds", sm.counter);
                }

                break;
            case GameMode.Deathplay:
                if (gmode != lastgmode)
                {
                    World.play_sound(Clips.Heal);
                    World.Bigmsg("Let the deathmatch begin!");
                    World.player_release();
                    World.robot_startgame();
                }

                break;

            case GameMode.End:
                // Entry actions run once: score the result, send the local player's state, show
                // sm.msg, play a sound and release players.
                if (gmode != lastgmode)
                {
                    World.Log("Gamemode.End occurring, should send me");
                    score_win_loss();
                    World.send_me();
                    if (gmode == GameMode.End)
                    {
                        World.Bigmsg(sm.msg);
                    }

                    World.play_sound(Clips.Heal);
                    World.player_release();
                }

                if (sm.counter == 8)
                {
                    World.Log("Gamemode.End show_stats occurring");
                    World.show_stats();
                }

                if (sm.counter < 3 && sm.counter > 0)
                {
                    World.Log("END: Game resetting in {0} seconds", sm.counter);
                }

                // At 0 or below the client switches itself to Continue. Random.Range(1, 5) returns
                // 1 to 4, so the advert shows with a chance of 1 in 4.
                if (sm.counter <= 0)
                {
                    World.Bigmsg("END: Game resetting NOW ");
                    // Switches us to game mode 9 (continue)
                    start_continue();
                    if (UnityEngine.Random.Range(1, 5) == 1)
                    {
                        World.show_advert();
                    }
                  
                    World.play_sound(Clips.Heal);
                }

                break;
            case GameMode.Testing:
                break;
            case GameMode.Continue:
                break;
        }


        // Updated only after the switch, so each entry test above sees a mode change exactly once.
        lastgmode = gmode;
        World.Log("lastgmode = {0}", lastgmode);
    }

    /// <summary>
    /// Drops mastership and runs do_mode locally with a Continue message. This needs gthis, so
    /// do_mode must already have run once, and the message gets past do_mode's guard only if gmode
    /// isn't already Continue.
    /// </summary>
    public static void game_restart()
    {
        ismaster = false;
        World.set_continue(true);
        gthis.do_mode(new SendMode(GameMode.Continue,0,0,"none"));
    }
    /// <summary>
    /// Shows the continue popup only on the first entry, when mmode is not yet Continue. It then
    /// sets both modes to Continue and drops mastership, so do_mode ignores messages until
    /// mode_update sees the press.
    /// </summary>
    public static void start_continue()
    {
        if (mmode != GameMode.Continue)
        {
            World.popup_continue();
        }
        
        mmode = GameMode.Continue;
        gmode = GameMode.Continue;
        ismaster = false;
    }

    public bool is_master()
    {
        return ismaster;
    }

    /// <summary>
    /// Convenience overload that uses the mode's name as the message text.
    /// </summary>
    public void mode_send(GameMode gm,int counter)
    {
        mode_send(gm,counter,gm.ToString());
    }
    /// <summary>
    /// Always updates mmode and mcounter, but broadcasts only while sent is false. A second call in
    /// the same master tick, or one made after an earlier send, only changes state, and the
    /// master's next tick broadcasts it.
    /// </summary>
    public void mode_send(GameMode gm, int counter, string info)
    {
        mmode = gm;
        mcounter = counter;
        if (!sent)
        {
            World.Log("master: mode_send, mmode {0} counter {1}", mmode, counter);
            World.send_cmd("sendmode", new SendMode(mmode, mcounter, World.get_pid(),info).ToJson(), true);
        }

        sent = true;
    }


    public static void set_tag(bool x)
    {
        is_tag = x;
    }

    /// <summary>
    /// Acts only for a client that do_mode flagged as joining mid-Play: it loads the map and
    /// schedules the chest reset 2 seconds later. The flag is cleared either way.
    /// </summary>
    public static void gotmap()
    {
        if (needmap)
        {
            World.load_map1();
            needchests = Time.time + 2;
        }

        needmap = false;
    }

    public void mode_update()
    {
        // After the continue press the client rejoins as a non-master in Lobby with a full
        // 60-second counter and skips the rest of this frame.
        if (gmode == Mode.GameMode.Continue && World.get_continue())
        {
            World.Log("User pressed continue, so join next game");
            World.close_continue();
            World.game_restart(); // joins a new game, next lobby will handle it
            mmode = GameMode.Lobby;
            gmode = GameMode.Lobby;
            ismaster = false;
            mcounter = LOBBY_TIME;
            return;
        }
        
        // every 9 secs check that master is still alive
        if ((Time.time - lastmode) > 9 || World.force_hg || (Time.time < 4 && lastmode == 0))
        {
            World.Log("mode_update: gmode {0}, choose master", gmode);
            choose_master();
            lastmode = Time.time;
        }


        if ((ismaster == false) && World.force_hg)
        {
            World.Log("master: I'm not the master, but pressed start, so sending event");
            // Clearing sent first keeps an earlier send from suppressing the Start broadcast.
            sent = false;
            mode_send(GameMode.Start, LOBBY_TIME_FAST);
            World.force_hg = false;
           
            return;
        }

        if (ismaster)
        {
            // don't execute too frequently
            if ((Time.time - lastsend) < 1.0)
                return;

            int nalive = World.nalive();
            int nreal = World.nreal();
            // sent is cleared once per tick, so only the first mode_send below, or the fallback at
            // the end, actually broadcasts.
            sent = false;
            lastsend = Time.time;

            // Decremented before the checks, so a 60-second lobby first sees 59.
            mcounter--;
            World.Log("mode: (master) current state {0} {1}", mmode.ToString(), mcounter);
            switch (mmode)
            {
                case GameMode.Countdown:
                    // A new real player during Countdown resends the map and pushes the timer back
                    // up to 9 if it was lower; during Play only the map is resent.
                    if (nreal > lastnreal)
                    {
                        if (mcounter < 9)
                        {
                            mcounter = 9;
                            World.Bigmsg("Reset countdown for new player");
                        }

                        World.resendmap();
                    }

                    break;
                case GameMode.Play:
                    if (nreal > lastnreal)
                        World.resendmap();
                    break;
            }

            lastnreal = nreal;
            switch (mmode)
            {
                case GameMode.Testing:
                    if (needs_restart)
                    {
                        needs_restart = false;
                    }

                    // A master still in Testing opens a normal 60-second lobby.
                    mode_send(GameMode.Lobby, LOBBY_TIME);
                    break;
                case GameMode.Lobby:
                    // Clearing the flag here lets the following game request its own next lobby
                    // through newlobby.
                    done_newlobby = false;
                    // At 50 the result of start_now_inprogress is discarded. Later, whenever it
                    // returns true, the increment below cancels this tick's decrement and holds
                    // the lobby timer.
                    if (mcounter == 50)
                    {
                        Uistuff.start_now_inprogress();
                    }

                    // A forced start cuts a longer lobby down to 6 seconds.
                    if (mcounter > LOBBY_TIME_FAST && World.force_hg)
                    {
                        World.force_hg = false;
                        mcounter = LOBBY_TIME_FAST;
                    }

                    if (Uistuff.start_now_inprogress())
                    {
                        mcounter++; // pause the countdown in the lobby
                    }

                    // At 2 robots are added and the map is resent; once below 0 the master moves
                    // to a 15-second Countdown.
                    if (mcounter == 2)
                    {
                        World.add_robots();
                        World.sendmap(); // Resend map in case any new players joined
                    }

                    if (mcounter < 0)
                    {
                        mode_send(GameMode.Countdown, START_TIME);
                    }

                    break;
                case GameMode.Countdown:
                    // At 9, with more than 4 real players, the master requests the next lobby
                    // early. In tag mode it also picks the target and broadcasts it as a "tag"
                    // misc command.
                    if (mcounter == 9)
                    {
                        if (nreal > 4)
                        {
                            newlobby(); // start the next game before we finish this game.
                        }

                        if (is_tag)
                        {
                            string uid = World.choose_rob();

                            World.net.send_cmd("sendmisc", new Mymisc(0, "tag", uid).ToJson(), true);
                            World.Log("choosed rob {0}", uid);
                        }
                    }

                    // At 6 on_your_marks runs and at 5 treasure and boxes are created; below 1 the
                    // master moves to a 360-second Play.
                    if (mcounter == 6)
                    {
                        World.on_your_marks();
                    }

                    if (mcounter == 5)
                    {
                        World.send_treasure();
                        World.create_boxes();
                    }

                    if (mcounter < 1)
                    {
                        mode_send(GameMode.Play, PLAY_TIME);
                    }

                    break;
                case GameMode.Play:
                    isforce = false;
                    // Called on every tick, but done_newlobby makes newlobby request a lobby only
                    // once.
                    newlobby(); // start the next game before we finish this game if anyone has joined
                    World.players_show();
                    World.Log("mode: play: rdied={0} stuck={1} nalive={2} nreal={3}", World.rob_died(),
                        World.everyone_stuck(), nalive, nreal);
                    // If the robber wins (or we have one player left) end the game early
                    if (is_tag)
                    {
                        // gameendmsg runs twice here, once for the warning and once for the End
                        // message text.
                        if (World.rob_died() || World.everyone_stuck())
                        {
                            World.Warn("Game ended because {0}", gameendmsg());
                            mode_send(GameMode.End, END_TIME, gameendmsg());
                            break;
                        }


                        // A tag game also ends when exactly one player is alive or no real players
                        // remain.
                        if (nalive == 1 || nreal == 0)
                        {
                            World.Warn("master: 1 player left, so end game");
                            mode_send(GameMode.End, END_TIME, "No one left!");

                            break;
                        }
                    }

                    if ((mcounter < 30) && !done_newlobby)
                    {
                        newlobby();
                    }

                    // With no early ending, the Play timer running below 0 ends the game with
                    // "Timeout".
                    if (mcounter < 0)
                    {
                        mode_send(GameMode.End, END_TIME, "Timeout");
                    }

                    break;
                case GameMode.Deathmatch:
                    if (mcounter < 0)
                    {
                        World.Log("master: Deathmatch START");
                        mode_send(GameMode.Deathplay, DEATHMATCH_MAX);
                    }

                    break;
                case GameMode.Deathplay:
                    // Deathplay ends as soon as at most one player is alive or no real players
                    // remain; otherwise it ends when the timer runs below 0.
                    if (nalive <= 1 || nreal == 0)
                    {
                        mode_send(GameMode.End, END_TIME, "Ended, everyone dead");

                        World.Log("master: Someone has won");
                    }
                    else if (mcounter < 0)
                    {
                        World.Bigmsg("master: Deathmatch time exceeded");
                        mode_send(GameMode.End, END_TIME, "Ended, Game time exceeded");
                    }

                    break;
                case GameMode.End:
                    newlobby(); // start a new game in lobby now, which wont start till we are out of game end mode
                    
                    break;
            }

            // When no transition happened this tick, the current mode and the decremented counter
            // are rebroadcast, so clients receive the countdown every second.
            if (!sent)
            {
                mode_send(mmode, mcounter);
            }
        }
    }

    /// <summary>
    /// Requests a new lobby from World at most once, until a master Lobby tick clears
    /// done_newlobby.
    /// </summary>
    public static void newlobby()
    {
        if (!done_newlobby)
            World.net_newlobby();

        done_newlobby = true;
    }
}
