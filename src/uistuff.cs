/*
 * Drives the game's menus and HUD: it finds panels and text components at startup, switches which
 * panel is visible, and forwards player choices such as play, quit, server, vote and quality to
 * the static World and Mode classes. Update runs three timers off Time.time: a notice that hides
 * after its deadline, a queue of big messages shown one at a time, and a chat block that drifts
 * sideways. Pausing, close_others and ui_play share the static ispaused flag, and most panel
 * openers call close_others before showing their own panel. Quality persists in PlayerPrefs, where
 * -1 means automatic tuning.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.UI;

using UnityEngine.InputSystem.EnhancedTouch;
using gamelink;
using System.Net;
using System.Net.Sockets;

using System.Collections.Generic;
using VisualDesignCafe.Rendering.Nature;

#pragma warning disable 0414

public class Uistuff : MonoBehaviour
{
    public GameObject teampanel;
    public GameObject joystick_look;
    public GameObject joystick_attack;
    public GameObject msgs;
    public GameObject playmenu;
    public GameObject mainmenu;
    public GameObject saymenu;
    public GameObject optionsmenu;
    public GameObject scorepanel;
    public GameObject namepanel;

    public TMP_InputField tinput;
    public TMP_InputField teaminput;
    private TMP_Text noticemsg;
    private TMP_Text bigmsgtxt;
    private TMP_Text killmsgtxt;
    private TMP_Text scorepaneltxt;
    private TMP_Text msgtxt;
    public TMP_Dropdown tdropdown;
    public Slider slider;
    private GameObject escbutton;
    private float big_time = 0;
    private static Color original_color;

    private GameObject touchmenu;
    public GameObject startmenu;
    private GameObject notices;
    public GameObject bigmsg;
    private GameObject killmsg;
    private GameObject crosshair;
    private GameObject touchtest;
    /// <summary>
    /// Per-map state for three map choices: my_vote marks which map this client currently backs,
    /// vote_delta holds the last change sent, and total_votes holds the running tallies shown on
    /// the vote panel.
    /// </summary>
    private bool[] my_vote = new bool[3];
    private int[] vote_delta = new int[3];
    private int[] total_votes = new int[3];

    public GameObject votepanel;

    public GameObject continuepanel;
    private GameObject but1;
    private GameObject but2;
    private GameObject but3;

    private TMP_Text num1;
    private TMP_Text num2;
    private TMP_Text num3;

    public TMP_InputField server_ip;
    public GameObject serverpanel;
    public GameObject GlobalVolume;

    public GameObject maincamera;
    public TMP_InputField teamid;
    public static int quality = 1;
    public static bool quality_auto = true;

    /// <summary>
    /// Parallel queues of big-message texts and their display seconds; entries are added and
    /// removed together, so one index always refers to one message.
    /// </summary>
    public static List<string> biglist = new List<string>();
    public static List<float> bigtime = new List<float>();
    /// <summary>
    /// Resting x of the chat block, recorded in Start; Update slides the block right from here.
    /// </summary>
    public float basex = 0.0f;
    public float basey = 0.0f;

    /// <summary>
    /// Time.time at which Update restarts the game after kill_myself; 0 means no restart is
    /// pending.
    /// </summary>
    private static float do_restart = 0;

    void Start()
    {
        touchmenu = GameObject.Find("UI_Canvas_StarterAssetsInputs_Joysticks");
        touchtest = GameObject.Find("b_touch");

        // The vote panel is switched on only long enough for GameObject.Find to locate its number
        // labels, since Find skips inactive objects, and is then switched off again.
        votepanel.SetActive(true);
        but1 = GameObject.Find("num.1");
        if (but1 != null)
        {
            num1 = but1.GetComponent<TMP_Text>();
        }
        but2 = GameObject.Find("num.2");

        if (but2 != null)
        {
            num2 = but2.GetComponent<TMP_Text>();
        }
        but3 = GameObject.Find("num.3");
        if (but3 != null)
        {
            num3 = but3.GetComponent<TMP_Text>();
        }
        votepanel.SetActive(false);
        // Read before msgs is deactivated, because GetComponentInChildren without includeInactive
        // skips children of inactive objects.
        msgtxt = msgs.GetComponentInChildren<TMP_Text>();
        basex = msgs.transform.localPosition.x;
        basey = bigmsg.transform.localPosition.y;
        msgs.SetActive(false);
        escbutton = GameObject.Find("Esc");

        noticemsg = GameObject.Find("NoticeMsg").GetComponent<TMP_Text>();
        notices = GameObject.Find("Notices");
        original_color = notices.GetComponent<Image>().color;

        bigmsgtxt = bigmsg.GetComponentInChildren<TMP_Text>();
        scorepaneltxt = scorepanel.GetComponentInChildren<TMP_Text>();

        killmsgtxt = GameObject.Find("Killmsgtxt").GetComponent<TMP_Text>();

        killmsg = GameObject.Find("Killmsg");

        // Enters the paused main-menu state; with force set, the call changes nothing further if
        // the UI is already paused.
        ui_pause(true);

        tinput.text = PlayerPrefs.GetString("useralias", "YourName");
        World.setuseralias(tinput.text);

        mainmenu.SetActive(true);
        optionsmenu.SetActive(false);
        scorepanel.SetActive(false);

        slider.value = PlayerPrefs.GetFloat("volume", 1.0f);
        AudioListener.volume = slider.value;
        ui_notice("Test notice");

        bigmsg.SetActive(false);
        int defaultindex = 5;


            // Local variable that hides the static field; the dropdown is offset by one because
            // index 0 is Auto Tune, so a stored -1 selects Auto Tune and level 2 selects entry 3.
            int quality = PlayerPrefs.GetInt("quality", defaultindex);
        string[] names = QualitySettings.names;
        tdropdown.options.Add(new TMP_Dropdown.OptionData("Auto Tune"));
        for (int i = 0; i < names.Length; i++)
        {
            tdropdown.options.Add(new TMP_Dropdown.OptionData(names[i]));
        }
        tdropdown.value = quality + 1;

        // use_quality reads the preference again itself, so the dropdown only mirrors the stored
        // setting here.
        use_quality();

        server_ip.text = PlayerPrefs.GetString("serverip", "");
        World.setip(server_ip.text);
        if (server_ip.text.Length > 0)
        {
            World.Warn("Connecting to {0}", server_ip.text);
        }

        ispaused = true;

        close_others();
        // With no real alias the player is sent to the name panel and the method returns, so the
        // joystick-off step below is skipped.
        if (tinput.text == "YourName" || tinput.text == "")
        {
            ui_open_namepanel();
            return;
        }
        else
        {
            playmenu.SetActive(true);
        }
        ui_joystick_enable_off();
    }

    /// <summary>
    /// Hides each listed menu panel so callers can show just the one they need; HUD pieces such as
    /// notices, the big message and chat are left alone.
    /// </summary>
    void close_others()
    {
        teampanel.SetActive(false);
        mainmenu.SetActive(false);
        votepanel.SetActive(false);
        continuepanel.SetActive(false);
        serverpanel.SetActive(false);

        saymenu.SetActive(false);
        playmenu.SetActive(false);
        optionsmenu.SetActive(false);
        startmenu.SetActive(false);
        scorepanel.SetActive(false);
        namepanel.SetActive(false);
    }

    /// <summary>
    /// Whether the big-message panel is currently shifted down by 150, so each downward move is
    /// undone exactly once.
    /// </summary>
    static bool bigmoved = false;
    float notice_time = 0.0f;

    /// <summary>
    /// Moves the head of the queue into the big-message text and sets its expiry, doing nothing on
    /// an empty queue. A leading '*' is stripped and lowers the panel by 150, e.g. '*Round over'
    /// shows 'Round over' lowered, and the next plain message moves it back up.
    /// </summary>
    void next_bigmsg()
    {
        bool lower = false;

        if (biglist.Count > 0)
        {
            bigmsgtxt.text = string.Format("{0}", biglist[0]);
            big_time = Time.time + bigtime[0];
            biglist.RemoveAt(0); bigtime.RemoveAt(0);
            bigmsg.SetActive(true);
            if (bigmsgtxt.text.StartsWith("*"))
            {
                bigmsgtxt.text = bigmsgtxt.text.Substring(1);
                lower = true;
            }
            if (lower == true && bigmoved == false)
            {
                bigmsg.transform.Translate(0, -150, 0);
                bigmoved = true;
            }
            if (lower == false && bigmoved == true)
            {
                bigmsg.transform.Translate(0, 150, 0);
                bigmoved = false;
            }
        }
    }
    void Update()
    {
        // An empty text means nothing is showing, so the next queued message, if any, is pulled
        // in.
        if (bigmsgtxt.text == "")
        {
            next_bigmsg();
        }

        // The deadline is cleared before restarting so the restart fires only once.
        if (do_restart != 0 && do_restart < Time.time)
        {
            World.Log("do_restart: auto restart as killed myself");
            do_restart = 0;
            Mode.game_restart();
        }

        if (notice_time != 0 && Time.time > notice_time)
        {
            noticemsg.text = "";
            notice_time = 0.0f;
            notices.SetActive(false);
        }

        // When the current message expires, its text is cleared, but the panel is hidden only if
        // nothing is queued, so it stays up between queued messages.
        if (big_time != 0 && Time.time > big_time)
        {
            bigmsgtxt.text = "";
            big_time = 0.0f;
            if (biglist.Count == 0)
            {
                bigmsg.SetActive(false);
            }
            next_bigmsg();

        }
        // Slides the chat block right 20 units per second since the last line; e.g. 3 seconds
        // after msg_update it sits at basex + 60.
        Vector3 l = msgs.transform.localPosition;
        l.x = basex + ((Time.time - msgtime) * 20);
        msgs.transform.SetLocalPositionAndRotation(l, Quaternion.identity);
    }

    public void mobile_mode()
    {
        touchtest.SetActive(false);
        ui_play();
    }

    /// <summary>
    /// Applies a hit of 10 to the local player, attributed to the player itself, and schedules a
    /// restart one second later that Update carries out.
    /// </summary>
    public void kill_myself()
    {
        World.get_me().dohit(10, Vector3.up, Vector3.right, World.get_pid(), 0);

        do_restart = Time.time + 1;
    }

    /// <summary>
    /// Hiding the cursor also locks it to the window centre; showing it releases the lock.
    /// </summary>
    void SetCursorState(bool dohide)
    {
        Cursor.visible = !dohide;
        Cursor.lockState = dohide ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !dohide;
    }

    static bool isred = false;
    static public void ui_setred(bool x)
    {
        isred = x;
    }


    static float msgtime = 0.0f;
    /// <summary>
    /// Shows a notice for 190 seconds, tinted red or green by the static flag set through
    /// ui_setred; Update hides it after the deadline.
    /// </summary>
    public void ui_notice(string x)
    {
        noticemsg.text = x;
        notice_time = Time.time + 190;
        notices.SetActive(true);
        Image bimg = notices.GetComponent<Image>();
        if (isred)
        {
            bimg.color = Color.red;
        }
        else
        {
            bimg.color = Color.green;
        }
    }

    public void ui_setoptions(string name)
    {
    }

    public void ui_killmsg(string x)
    {
        killmsgtxt.text = x;
    }

    public void bigmsg_reset()
    {

        biglist.Clear();
        bigtime.Clear();
    }
    /// <summary>
    /// Queues a message. A duration of 1 second or less picks a default that shrinks as the queue
    /// grows, counting the new entry: 0.9 s alone, 0.3 s with two queued, 0.1 s with three or more.
    /// If a message is already showing with more than a second left, its end is pulled in to one
    /// second from now so the queue moves on.
    /// </summary>
    public void ui_bigmsg(string x, float t)
    {
        World.Log("bigmsg  q={0} {1}", biglist.Count, x);
        biglist.Add(x);
        if (t <= 1.0f) //default fallback
        {
            t = 0.9f;
            if (biglist.Count > 1)
            {
                t = 0.3f;
            }
            if (biglist.Count > 2)
            {
                t = 0.1f;
            }
        }
        bigtime.Add(t);
        if (big_time != 0)
        {
            if (big_time > (Time.time + 1.0f))
            {
                big_time = Time.time + 1.0f;

            }
        }
    }

    public void ui_drop_network()
    {
        World.Warn("Closing Network for test");

        World.net_close("testing close network");
    }


    /// <summary>
    /// Puts the UI into menu mode without opening a panel: it marks the UI paused, drops the
    /// current big message, turns look input off and menu input on, and shows the cursor.
    /// </summary>
    public void ui_enable()
    {
        ispaused = true;
        bigmsgtxt.text = "";
        big_time = 0.0f;
        bigmsg.SetActive(false);
        World.enable_look(false);
        World.enable_menu(true);
        SetCursorState(false);
    }

    static bool ispaused = false;
    public void ui_pause(bool force)
    {
        World.Log("ui_pause: {0} ", force);
        // Any pending continue prompt is dismissed first, on every path through this method.
        ui_continue();
        // With force set, an already paused UI is left as it is; without force, the call toggles
        // between paused and playing.
        if (force && ispaused == true)
            return;

        // Unpausing hands off to ui_play; pausing hides all panels and shows the main menu below.
        ispaused = !ispaused;
        if (ispaused) close_others();
        if (!ispaused)
        {
            ui_play();
            return;
        }
        // A deadline of 1 second has already passed, so the next Update hides any notice.
        notice_time = 1.0f;
        mainmenu.SetActive(true);
        bigmsgtxt.text = "";
        big_time = 0.0f;
        bigmsg.SetActive(false);
        World.enable_look(false);
        World.enable_menu(true);
        SetCursorState(false);
        string text = "Quit";
        if (Mode.game_islive())
        {
            text = "Quit";
        }

        // Relabels the quit button; both branches above yield the same text.
        var f = mainmenu.transform.FindDeepChild("b_quitkill");
        TMP_Text t = null;
        if (but1 != null)
        {
            t = f.gameObject.GetComponentInChildren<TMP_Text>();
        }
        if (t)
        {
            t.text = text;
        }
    }

    /// <summary>
    /// Set while the start menu is up, so that ui_unpause treats resuming as a request to wait
    /// longer.
    /// </summary>
    static bool start_inprogress = false;
    public static bool start_now_inprogress() { return start_inprogress; }
    public void show_start_now()
    {
        start_inprogress = true;
        close_others();
        ui_enable();
        startmenu.SetActive(true);
    }

    public void msg_clear()
    {
        // Hides and empties the chat block only once 7 seconds have passed since the last line;
        // earlier calls do nothing.
        if ((Time.time - msgtime) > 7.0f)
        {
            msgs.SetActive(false);
            msglines.Clear();
        }
    }
    /// <summary>
    /// Joins the stored lines with newlines into the chat text, shows the block, resets its drift
    /// clock and puts it back at basex.
    /// </summary>
    public void msg_update()
    {
        string tstr = "";
        foreach (var amsg in msglines)
        {
            if (tstr.Length > 0)
            {
                tstr += "\n";
            }
            tstr += amsg;
        }
        if (msgtxt != null)
        {
            msgtxt.text = tstr;
        }
        msgs.SetActive(true);
        msgtime = Time.time;

        Vector3 l = msgs.transform.localPosition;
        l.x = basex;
        msgs.transform.SetLocalPositionAndRotation(l, Quaternion.identity);
    }
    static List<string> msglines = new List<string>();
    public void msg_line(string line)
    {
        // Keeps at most five lines: with five stored, the oldest is dropped before the new one is
        // added.
        if (msglines.Count > 4)
        {
            msglines.RemoveAt(0);
        }
        msglines.Add(line);
        msg_update();

        msgtime = Time.time;
    }


    public void show_scores(string thescores)
    {

        close_others();
        ui_enable();
        scorepanel.SetActive(true);
        scorepaneltxt.text = thescores;

    }

    public void close_scores()
    {
        scorepanel.SetActive(false);
    }

    public void ui_tag_variant()
    {
        ui_play();
        Mode.set_mcounter(10);
        Mode.set_tag(true);         //enable "tag" variant
    }
    public void ui_start_now()
    {
        ui_play();
        Mode.set_mcounter(10); //will trigger an immediate restart
    }
    public void ui_wait_longer()
    {
        ui_play();
        Mode.set_mcounter(80);
    }
    public void ui_say_start()
    {
        close_others();
        saymenu.SetActive(true);
    }
    public void ui_say(string words)
    {

        // Sends the text prefixed with the local player's username, then closes the say menu and
        // resumes play.
        World.sendmsg(string.Format("{0}: {1}", World.get_me().username, words));
        saymenu.SetActive(false);
        ui_play();
    }

    static bool server_running = false;

    /// <summary>
    /// Clearing ispaused first makes the forced ui_pause toggle into the paused menu even when the
    /// UI was already paused.
    /// </summary>
    public void ui_menu()
    {
        ispaused = false;
        ui_pause(true);
    }

    /// <summary>
    /// While the start menu is active, resuming also sets the mode counter to 80, as ui_wait_longer
    /// does; otherwise it resumes only if paused.
    /// </summary>
    public void ui_unpause()
    {
        if (start_now_inprogress())
        {
            ui_play();
            Mode.set_mcounter(80);
            return;
        }
        if (ispaused)
        {
            ui_play();
        }
    }

    public void ui_continue()
    {
        World.Log("ui_continue event - so disable button");
        World.set_continue(true);
        continuepanel.SetActive(false);
    }

    static bool touch_flag = false;
    /// <summary>
    /// Starts the game-link server on a background thread once; the static server_running flag
    /// makes later calls only warn. The client's server address is then set to this machine's IPv4
    /// address.
    /// </summary>
    public void ui_server()
    {
        if (server_running == true)
        {
            World.Warn("Server already running");
        }
        else
        {

            server_running = true;
            tsvr = new System.Threading.Thread(server_thread);
            tsvr.Start();
            World.Log("glink: Server started");
            World.Bigmsg("Server Started {0} {1}", GetLocalIPv4(), Network.DEFAULT_PORT);
            World.Warn("Server Started {0} {1}", GetLocalIPv4(), Network.DEFAULT_PORT);
            server_ip.text = GetLocalIPv4();
            World.setip(server_ip.text);

        }
    }

    public string GetLocalIPv4()
    {
        // Returns the first IPv4 address the host name resolves to, skipping IPv6 entries, or the
        // text noipfound when there is none.
        foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }
        return "noipfound";
    }

    static TcpServer svr;
    static System.Threading.Thread tsvr;
    /// <summary>
    /// Runs on the thread started by ui_server; the server it creates is kept in the static svr.
    /// </summary>
    public void server_thread()
    {
        svr = new TcpServer(TcpServer.getport(), false, "gamelink.log", false, null, null);
        svr.run();
    }

    public void ui_server_menu()
    {
        close_others();
        serverpanel.SetActive(true);
        mainmenu.SetActive(false);
    }

    /// <summary>
    /// Points World at the typed address, resumes play and restarts the game; the address is stored
    /// under serverip so that Start reloads it.
    /// </summary>
    public void ui_server_connect()
    {
        World.setip(server_ip.text);
        ui_play();
        World.game_restart();
        serverpanel.SetActive(false);
        PlayerPrefs.SetString("serverip", server_ip.text);

    }

    public void ui_play_network()
    {
        ui_play();
    }

    public void ui_play_friends()
    {
        close_others();
        teampanel.SetActive(true);
    }
    public void ui_play_friends_join()
    {

        // A team id that fails to parse leaves t at 0, so the player joins team 0.
        int t = 0;
        int.TryParse(teamid.text, out t);
        World.teamid = t;
        ui_play();

    }

    TcpServer lclsvr = null;
    /// <summary>
    /// Once per component instance, marks the game local and creates an in-process server wired to
    /// the network's getbf and sendbf. It then detaches it and waits 10 ms before joining through
    /// ui_play; later calls do nothing.
    /// </summary>
    public void ui_play_local()
    {
        if (lclsvr == null)
        {
            World.set_islocal(true);
            int port = TcpServer.getport();
            World.Log("lcl: Starting lcl server");
            lclsvr = new TcpServer(port, false, "gamelink.log", true, World.net.getbf, World.net.sendbf);
            lclsvr.detach();
            System.Threading.Thread.Sleep(10);
            ui_play();
        }
    }
    /// <summary>
    /// Main path back into the game. Without a real alias it reopens the name panel and stays
    /// paused. Otherwise it saves the alias, asks World to join the server and sets up either touch
    /// play, with on-screen controls and the Esc button, or mouse play, with those hidden and the
    /// cursor locked.
    /// </summary>
    public void ui_play()
    {
        start_inprogress = false;
        if ((tinput.text.Length == 0) || tinput.text == "YourName")
        {
            World.Bigmsg("Player Name/Alias REQUIRED");
            World.Warn("Please enter a name");
            ispaused = true;
            ui_open_namepanel();
            return;
        }
        close_others();
        serverpanel.SetActive(false);
        World.Log("play pressed {0}", tinput.text);

        PlayerPrefs.SetString("useralias", tinput.text);
        World.setuseralias(tinput.text);

        World.set_join_server(true);
        // touch_flag lets a non-handheld device take the touch path too; ui_touch flips it.
        if ((SystemInfo.deviceType == DeviceType.Handheld) || touch_flag == true)
        {

            World.Log("touch device detected");

            touchmenu.SetActive(true);
            mainmenu.SetActive(false);
            World.enable_look(true);
            World.set_touch(true);
            World.enable_menu(false);
            votepanel.SetActive(false);
            touch_enable(true);
            if (escbutton != null)
            {
                escbutton.SetActive(true);
            }
        }
        else
        {

            World.set_touch(false);
            if (escbutton != null)
            {
                escbutton.SetActive(false);
            }
            touchmenu.SetActive(false);
            mainmenu.SetActive(false);
            startmenu.SetActive(false);
            optionsmenu.SetActive(false);
            World.enable_look(true);
            World.enable_menu(false);
            touch_enable(false);
            votepanel.SetActive(false);
            SetCursorState(true);
            ispaused = false;
        }
    }

    public void ui_touch()
    {
        touch_flag = !touch_flag;
        if (touch_flag)
        {
            World.Warn("touch enabled");
        }
        else
        {
            World.Warn("Touch disabled");
        }
    }

    static private bool isenabled = false;
    /// <summary>
    /// Calls TouchSimulation only when the requested state differs from the recorded one; if the
    /// call throws, a warning is logged and isenabled keeps its old value, so the next call tries
    /// again.
    /// </summary>
    private void touch_enable(bool t)
    {
        try
        {
            if (t != isenabled)
            {
                if (t == true)
                {
                    TouchSimulation.Enable();
                }
                else
                {
                    TouchSimulation.Disable();
                }
            }
            isenabled = t;
        }
        catch (Exception e)
        {
            World.Warn("Exception {0}", e.Message);
        }
    }
    /// <summary>
    /// Replaces all vote arrays, then calls getvotes with zeros so the labels read 0.
    /// </summary>
    public void reset_voting()
    {
        my_vote = new bool[3];
        vote_delta = new int[3];
        total_votes = new int[3];
        getvotes(0, 0, 0);
    }

    public void enable_voting(bool en)
    {
        // Voting requests are ignored while the main menu is open.
        if (mainmenu.activeSelf) return;    //dont show during mainmenu

        if (en == true)
        {
            // Local choice and tallies are cleared; totals are rebuilt from the deltas received
            // through getvotes.
            for (int i = 0; i < 3; i++)
            {
                my_vote[i] = false;
                total_votes[i] = 0;
            }

            ui_pause(true);
            close_others();
            if (votepanel)
            {
                votepanel.SetActive(en);
            }
            serverpanel.SetActive(false);
        }
        else
        {
            if (votepanel)
            {
                votepanel.SetActive(false);
            }
            ui_unpause();
        }
    }
    /// <summary>
    /// Leaves the main menu first if it is open. Enabling pauses, shows the continue panel and
    /// tells World that continuing is not yet confirmed; ui_continue later sets it back to true and
    /// hides the panel. Disabling hides the panel and resumes.
    /// </summary>
    public void enable_continue(bool en)
    {
        if (mainmenu.activeSelf)
        {
            ui_play();
        }
        World.Log("uistuff: enable_continue {0}", en);
        if (en == true)
        {
            ui_pause(true);
            continuepanel.SetActive(en);
            World.set_continue(false);
            mainmenu.SetActive(false);
            serverpanel.SetActive(false);
        }
        else
        {
            continuepanel.SetActive(en);
            ui_unpause();
        }
    }

    /// <summary>
    /// Returns the index with the most votes. Ties go to the lowest index, because only a strictly
    /// larger count replaces the leader, and with no votes the result is 0; totals 2, 3, 3 give 1.
    /// </summary>
    public int choose_map()
    {
        int max_votes = 0;
        int max_id = 0;
        for (int i = 0; i < 3; i++)
        {
            if (total_votes[i] > max_votes)
            {
                max_id = i;
                max_votes = total_votes[i];
            }
        }
        return max_id;
    }

    /// <summary>
    /// Voting again for the current choice does nothing. Otherwise the delta sent removes this
    /// client's previous vote and adds the new one: switching from map 0 to map 2 sends -1, 0, 1,
    /// and a first vote for map 1 sends 0, 1, 0.
    /// </summary>
    private void dovote(int n)
    {
        if (my_vote[n])
        {
            return;
        }
        for (int i = 0; i < 3; i++)
        {
            vote_delta[i] = 0;
            if (my_vote[i])
            {
                vote_delta[i] = -1;
            }
            my_vote[i] = false;
        }
        vote_delta[n] = 1;
        World.net_sendvote(vote_delta[0], vote_delta[1], vote_delta[2]);
        my_vote[n] = true;
    }

    /// <summary>
    /// Adds received deltas to the running totals and writes them into the three labels.
    /// </summary>
    public void getvotes(int m1, int m2, int m3)
    {
        World.Log("getvotes {0} {1} {2} ", m1, m2, m3);
        total_votes[0] += m1;
        total_votes[1] += m2;
        total_votes[2] += m3;
        num1.text = string.Format("{0}", total_votes[0]);
        num2.text = string.Format("{0}", total_votes[1]);
        num3.text = string.Format("{0}", total_votes[2]);
    }


    public void ui_map1()
    {
        dovote(0);

        ui_play();
    }
    public void ui_map2()
    {
        dovote(1);
        ui_play();
    }
    public void ui_map3()
    {
        dovote(2);
        ui_play();
    }

    public void ui_nextchar()
    {
        World.next_char();
    }

    /// <summary>
    /// Saves camera_isfp under isfp as 1 or 0 after switching.
    /// </summary>
    public void ui_view()
    {
        World.camera_switch();
        PlayerPrefs.SetInt("isfp", World.camera_isfp() ? 1 : 0);
    }

    public static int get_quality() { return quality; }

    /// <summary>
    /// Works only in auto mode: it steps up one level to at most 5 and records the new level under
    /// quality_auto, so 3 becomes 4.
    /// </summary>
    public void increase_quality()
    {
        if (quality > 4) return;
        if (!quality_auto) return;
        PlayerPrefs.SetInt("quality_auto", quality + 1);
        set_quality(quality + 1);

        World.Warn("FPS increased quality: {0}", quality);
    }
    /// <summary>
    /// Mirror of increase_quality: in auto mode it steps down one level, stopping at 0.
    /// </summary>
    public void reduce_quality()
    {
        if (quality == 0) return;
        if (!quality_auto) return;
        PlayerPrefs.SetInt("quality_auto", quality - 1);
        set_quality(quality - 1);
        World.Warn("FPS reducing quality: {0}", quality);
    }

    /// <summary>
    /// Sets the Unity quality level, applying expensive changes, then tunes the Nature Renderer on
    /// the main camera. Level 0 turns it off, levels below 2 use distance 10 without shadows, level
    /// 2 uses 40 without shadows, and 3 or more draw shadows with distance 0.
    /// </summary>
    public void set_quality(int q)
    {
        World.Warn("Quality={0}", q);
        QualitySettings.SetQualityLevel(q, true);

        quality = q;

        var ncs = maincamera.GetComponent<NatureRendererCameraSettings>();

        if (q == 0) // none
        {
            ncs.Render = false;
        }
        else
        {
            ncs.Render = true;
        }
        if (q < 2) // low
        {
            ncs.RenderDistance = 10.0f;
            ncs.RenderShadows = false;
        }
        else if (q == 2) //medium
        {

            ncs.RenderShadows = false;
            ncs.RenderDistance = 40.0f;
        }
        else //high and very high
        {

            ncs.RenderShadows = true;
            ncs.RenderDistance = 0.0f;
        }
    }

    /// <summary>
    /// A stored -1 selects auto mode and resumes from the last auto level, default 2; any other
    /// value is a fixed level, default 4 when unset, and turns auto mode off.
    /// </summary>
    public void use_quality()
    {
        int defaultindex = 4;   // else high quality default

        int quality = PlayerPrefs.GetInt("quality", defaultindex);
        if (quality == -1)
        {
            quality_auto = true;
            quality = PlayerPrefs.GetInt("quality_auto", 2);
        }
        else
        {
            quality_auto = false;
        }
        set_quality(quality);
    }
    public void ui_options_back()
    {
        // Dropdown index 0 is Auto Tune, so subtracting one stores -1 for auto and the level
        // number otherwise.
        int quality = tdropdown.value - 1;
        close_others();
        // A changed choice resets the auto level to 2, so switching to Auto Tune starts from level
        // 2.
        if (PlayerPrefs.GetInt("quality", 4) != quality)
        {
            PlayerPrefs.SetInt("quality", quality);
            PlayerPrefs.SetInt("quality_auto", 2);
        }
        use_quality();

        mainmenu.SetActive(true);
        optionsmenu.SetActive(false);

    }

    public void ui_options()
    {
        close_others();
        optionsmenu.SetActive(true);
    }

    public void ui_open_namepanel()
    {
        close_others();
        namepanel.SetActive(true);
    }
    /// <summary>
    /// Applies and saves the slider volume; Start restores it from the volume preference.
    /// </summary>
    public void ui_volume()
    {
        World.Log("Volume set to {0}", slider.value);
        AudioListener.volume = slider.value;
        PlayerPrefs.SetFloat("volume", slider.value);
    }

    public void ui_level2()
    {
        World.start_hg();
        mainmenu.SetActive(false);
        optionsmenu.SetActive(false);
        ui_play();
    }
    bool autohit = false;

    public void ui_autohit_toggle()
    {
        autohit = !autohit;
        World.set_autohit(autohit);
    }
    bool joyison = false;
    /// <summary>
    /// Flips joystick visibility and look mode, then returns to play.
    /// </summary>
    public void ui_joystick_toggle()
    {
        if (joyison == false)
        {
            ui_joystick_enable_on();
        }
        else
        {
            ui_joystick_enable_off();
        }
        ui_play();
    }
    public void ui_joystick_enable_on()
    {
        joyison = true;
        joystick_attack.SetActive(true);
        joystick_look.SetActive(true);
        World.set_islook(joyison);
        World.Bigmsg("Joystick Enabled");
    }
    public void ui_joystick_enable_off()
    {
        joyison = false;
        joystick_attack.SetActive(false);
        joystick_look.SetActive(false);
        World.set_islook(joyison);
        World.Bigmsg("Joystick Disabled");
    }

    /// <summary>
    /// During a live game the player is killed first, which schedules a restart one second later,
    /// before play resumes and World is asked to quit.
    /// </summary>
    public void ui_quit()
    {
        if (Mode.game_islive())
        {
            kill_myself();
        }
        ui_play();
        World.game_quit_soon();
    }

    System.Threading.Thread sendlogt;
    /// <summary>
    /// Declared async void, so callers cannot await it; the Sent message appears only after the
    /// upload task completes.
    /// </summary>
    public async void ui_sendlog()
    {
        World.Bigmsg("Sending {0}", World.getlogfile());
        FileUploader uploader = new FileUploader();
        await uploader.sendlog();
        World.Bigmsg("Sent");
    }
}
