using System;
using System.Collections.Generic;
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Cinemachine;
using EPOOutline;
using VisualDesignCafe.Rendering.Nature;

[RequireComponent(typeof(CharacterController))]
#if ENABLE_INPUT_SYSTEM
[RequireComponent(typeof(PlayerInput))]
#endif
public class FirstPersonController : MonoBehaviour
{
    float SWORDLENGTH=2; //  arm length + sword

    Myinput my=new Myinput();
    [Header("Player")]
    public float basex=0,basey=0,basez=0;
    public bool isrobot;
    bool runmode;
    public bool IsPlayer2=false;
    float MoveSpeed = 3; // meters/second
    float walkscale=0.4f; // animation speed to movement speed
    float SprintSpeed = 5;
    float RotationSpeed = 6; // Fast
    float SpeedChangeRate = 10;

    float JumpHeight = 2;
    float Gravity = -16; // metres/second/second

    float JumpTimeout = 0.1f;
    float FallTimeout = 0.15f;

    bool Grounded = true;
    float GroundedRadius = 0.5f;

    float TopClamp = 70;
    float BottomClamp = -60;
    float TopClampTouch = 45;
    float BottomClampTouch = -30;
    float _terminalVelocity = 153;
    float GLIDE_DROP = 7;

    public HealthBar healthbar;
    public TMP_Text playername;
    bool doheal;
    public LayerMask GroundLayers;
    public GameObject CinemachineCameraTarget;
    float user_pitch;
    float user_rot;
    float _speed;
    float _verticalVelocity;
    Vector3 lastlook;
    float _jumpTimeoutDelta;
    float _fallTimeoutDelta;
    float attack_cooldown;
    PlayerInput _playerInput;
    CharacterController _controller;
    StarterAssetsInputs _input;
    GameObject _mainCamera;
    Camera thecamera;
    GameObject target;
    const float _threshold = 0.01f;

    private bool IsCurrentDeviceMouse
    {
        get
        {
#if ENABLE_INPUT_SYSTEM
            return _playerInput.currentControlScheme == "KeyboardMouse";
#else
            return false;
#endif
        }
    }

    bool hasgrenade()
    {
        if (me.activated == Oname.Grenade)
        {
            return true;
        }

        return false;
    }
    bool isflameon()
    {
        if (is_jet_activated() && my.isjet)
        {
            return true;
        }

        return false;
    }
    public void Log(string text, params object[] args)
    {
        World.Log("fp:{0} {1} p2={2} {3}", me.username, me.isrobot ? "robot" : "", me.isplayer2, string.Format(text, args));
    }
    float last_teleport=0;

    public void Teleport(Vector3 pos,bool isenter)
    {
        World.Log("Teleport {0} last={1}", isenter, Time.time-last_teleport);
        if (isenter)
        {
            if (Time.time - last_teleport > 5)
            {
                setpos(pos);
                last_teleport = Time.time;
            }
        }
        else
        {
            last_teleport = 0;
        }
    }
    public bool IsGrounded()
    {
        return Grounded;
    }

    public void setaplayer(Aplayer a)
    {
        me = a;
        IsPlayer2 = a.isplayer2;
        Log("setalplayer name={0} isplayer2={1} {2}", a.username, IsPlayer2, a.pid);
        LateAwake();
    }

    void LateAwake()
    {
        if (IsPlayer2) // copy whatever the player does - no local input
        {
            my.look = new Vector3(1f, 0.0f, 1f);
            my.move = new Vector2(0.0f, 0.0f);
        }
        else
        {
            if (_mainCamera == null)
            {
                _mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
                thecamera = Camera.main;
            }
        }

        target = GameObject.FindGameObjectWithTag("target");
        LateStart();
    }
    void Awake()
    {
    }
    void keyinput(char c)
    {
        int drop = 0;
        if (c > '0' && c <= '9')
        {
            int isel = c - '1';
            World.activate_only(isel);
        }

        if (c == '!')
        {
            drop = 1;
        }

        if (c == '@')
        {
            drop = 2;
        }

        if (c == '#')
        {
            drop = 3;
        }

        if (c == '$')
        {
            drop = 4;
        }

        if (c == '%')
        {
            drop = 5;
        }

        if (c == '^')
        {
            drop = 6;
        }

        if (c == '&')
        {
            drop = 7;
        }

        if (drop != 0)
        {
            World.drop_only(drop - 1);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!IsPlayer2)
        {
            Keyboard.current.onTextInput += keyinput;
        }
    }

    public void newskin()
    {
        anim = GetComponentInChildren<Animator>();
        thebody = transform.FindDeepChild("thebody");

    } // new skin
    void assign_joystick() {
        if (!IsPlayer2)
        {
            Log("Assigining joystick object");
            GameObject joy;
            joy = GameObject.Find("UI_Canvas_StarterAssetsInputs_Joysticks");
            if (joy)
            {
                Log("canvas {0}", joy.name);
                StarterAssets.UICanvasControllerInput uc = joy.GetComponent<StarterAssets.UICanvasControllerInput>();
                Log("ui {0}", uc.name);
                uc.starterAssetsInputs = GetComponent<StarterAssetsInputs>();
                Log("Assigining joystick object - done {0}", uc.starterAssetsInputs);
            }
            else
            {
                World.Warn("Joystick not found - probably disabled");
            }
        }
    }
    void LateStart()
    {
        net = FindObjectOfType<Network>();
        sounds = GetComponent<Sounds>();
        AudioSource audio = GetComponent<AudioSource>();
        sounds.init(audio);
        _controller = GetComponent<CharacterController>();
        if (start_at != Vector3.zero)
        {
            setpos(start_at); // replay movements
        }
        start_at = Vector3.zero;


        if (!IsPlayer2)
        {
            _input = GetComponent<StarterAssetsInputs>();
            my = _input.my;

#if ENABLE_INPUT_SYSTEM
            _playerInput = GetComponent<PlayerInput>();
#endif
            Transform hat = transform.FindDeepChild("BannerCan");
            if (hat)
            {
                hat.gameObject.SetActive(false);
            }

        }

        assign_joystick();

        _jumpTimeoutDelta = JumpTimeout;
        _fallTimeoutDelta = FallTimeout;

        anim = GetComponentInChildren<Animator>();
        w = GameObject.Find("World").GetComponent<World>();
        isattackhash = Animator.StringToHash("IsAttack");
        isjumphash = Animator.StringToHash("IsJump");
        isdeadhash = Animator.StringToHash("IsDead");
        ishithash = Animator.StringToHash("IsHit");
        speedhash = Animator.StringToHash("Speed");
        ongroundhash = Animator.StringToHash("OnGround");
        clookat = gameObject.transform.Find("PlayerCameraRoot");
        if (clookat == null)
        {
            Log("Sorry clookat - PlayerCameraRoot not found");
        }

        ulookat = gameObject.transform.Find("ulookat");
        if (ulookat == null)
        {
            Log("Sorry ulookat not found");
        }

        ctip = gameObject.transform.Find("Tip");
        ctrig = gameObject.transform.Find("Trigger");
        ctrig2 = gameObject.transform.Find("Trigger2");
        Transform child;
        child = gameObject.transform.Find("Line");
        if (child)
        {
            line = child.GetComponent<LineRenderer>();
        }

        child = gameObject.transform.Find("Line2");
        if (child)
        {
            line2 = child.GetComponent<LineRenderer>();
        }

        child = gameObject.transform.Find("Line3");
        if (child)
        {
            line3 = child.GetComponent<LineRenderer>();
        }

        newskin(); // set thebody
    }

    public void attach_sword(string sname)
    {
        Log("Attach sword {0}", sname);
        remove_sword();
        GameObject me = gameObject;

        GameObject mysword;
        mysword = Resources.Load(string.Format("Prefabs/{0}", sname), typeof(GameObject)) as GameObject;
        if (mysword == null)
        {
            World.Warn("attach: Could not load prefab {0}",sname);
            return;
        }

        sword = Instantiate(mysword, new Vector3(0, 0, 0), Quaternion.identity);
        GameObject spine;
        rhand = me.transform.FindDeepChild("mixamorig:RightHand")?.gameObject;
        spine = me.transform.FindDeepChild("mixamorig:Spine1")?.gameObject;
        if (sname == "Jetpack") {
            rhand = spine;
        }

        if (rhand == null)
        {
            World.Warn("Player doesn't have a right hand!");
            remove_sword();
            return;
        }

        sword.transform.parent = rhand.transform;

        sword.transform.localPosition = new Vector3(0.00032f, 0.00345f, 0.00035f);
        sword.transform.localEulerAngles = new Vector3(-0.581f, -107.471f, 89.831f);
        if (sname == "Jetpack") {
                sword.transform.localPosition = new Vector3(0.0044f, -0.0127f, -0.0042f);
                sword.transform.localEulerAngles = new Vector3(-0.581f, -107.471f, 0);
        }
        if (sname == "Hammer") {
                sword.transform.localEulerAngles = new Vector3(-90, -107.4f, 180);
            }
        if (sname == "Hammer") {
                sword.transform.localEulerAngles = new Vector3(-52, -184, -99);
            }


    }

    public void attach_shield(string sname)
    {
        remove_shield();
        GameObject me = gameObject;

        GameObject myshield;
        myshield = Resources.Load(string.Format("Prefabs/{0}", sname), typeof(GameObject)) as GameObject;
        shield = Instantiate(myshield, new Vector3(0, 0, 0), Quaternion.identity);
        lhand = me.transform.FindDeepChild("mixamorig:LeftHand")?.gameObject;
        if (lhand == null)
        {
            remove_shield();
            return;
        }
        shield.transform.parent = lhand.transform;
        shield.transform.localPosition = new Vector3(0, 0.001096f, 0.00132f);
        shield.transform.localEulerAngles = new Vector3(-63, 72, -80);
        shield.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
    }

    public void remove_shield()
    {
        if (shield)
        {
            Destroy(shield);
        }

        shield = null;
    }

    public void remove_sword()
    {
        if (sword)
        {
            Destroy(sword);
        }

        sword = null;
    }

    void respawn_now()
    {
        respawn_time = 0;
        me.set_health(1.0f);
        if (anim)
        {
            anim.SetBool(isdeadhash, false);
        }

        set_ghost(true);
        me.isghost = true;
        World.send_me();
    }

    public Vector3 get_pos()
    {
        return transform.position;
    }

    public void set_ghost(bool isghost)
    {
        if (isghost)
        {
            World.apply_skins(me.go, "19_zombie_man");
        }
        else
        {
            World.apply_skins(me.go,me.prefab);
        }
    }

    string last_prefab="";
    float last_sent=0;
    int last_nkilled=-1;
    bool last_dead = false;
    bool last_ghost = false;
    float last_winrate=-1;

    // sendupdate
    void send_changed()
    {
        bool changed=false;
        if (last_sent != 0)
        {
            if (me.prefab != last_prefab)
            {
                changed = true;
            }

            if (me.isonground != last_dead)
            {
                changed = true;
            }

            if (me.isghost != last_ghost)
            {
                changed = true;
            }

            if (me.nkilled != last_nkilled)
            {
                changed = true;
            }

            if (me.winrate != last_winrate)
            {
                changed = true;
            }

            if (Time.time - last_sent > 20)
            {
                changed = true;
            }

            if (!changed)
            {
                return;
            }

            NewPlayer np = new NewPlayer(me.username, "player", me.prefab, me.pid, me.uid, me.go.transform.position,
                me.isghost, me.isonground, me.get_health(),0,me.isrobot, me.winrate, me.nkilled, me.get_hitrate()) ;

            net.send_cmd("sendnew", np.ToJson(), false);
        }

        last_prefab = me.prefab;
        last_sent = Time.time;
        last_dead = me.isonground;
        last_ghost = me.isghost;
        last_nkilled = me.nkilled;
        last_winrate = me.winrate;
    }

    // Update is called once per frame
    void Update()
    {
        if (my.jump && World.auto_pickup_hit())
        {
            if (me.activated == Oname.Grenade)
            {
                if (Time.time - lastg > 1.5f)
                {
                    my.jump = false;
                    my.attack = true;
                    lastg = Time.time;
                    action_isdone = true;
                }
            }

            if (is_jet_activated())
            {
                if (!Grounded)
                {
                    jet_timer = Time.time + 0.3f;
                    my.jump = false;
                }
            }
        }

        if (World.auto_pickup_hit() && !Grounded)
        {
            if (jet_timer > Time.time)
            {
                my.isjet = true;
            }
        }

        if (Time.time - game_started > 25)
        {
            say_rob(Clips.Hit);
        }

        if (Time.time < seekuntil)
        {
            seek_object(seeklook, 1);
        }

        ismovelook = World.is_movelook();
        try
        {
            anim = GetComponentInChildren<Animator>();
            if (respawn_time > 0)
            {
                if (respawn_time < Time.time || World.nalive()==1)
                {
                    respawn_now();
                }
            }

            if (isrobot)
            {
                robot_input();
            }

            if (me != null)
            {
                if (Time.time > blocking_stop)
                {
                    blocking_stop = 0;
                    me.blocking = false;
                }
            }

            Vector2 m = World.get_touch(); // touch screen
            if (m != Vector2.zero)
            {
                do_touch(m);
            }

            if (IsPlayer2)
            {
                if (inlist.Count > 0)
                {
                    my = inlist[0];
                    inlist.RemoveAt(0);
                }

                if (inlistmask.Count > 0)
                {
                    inlistmask[0].apply(my);
                    if (my.jump)
                    {
                        Log("Got jump");
                    }

                    inlistmask.RemoveAt(0);
                }
            }

            if (w && !IsPlayer2 || isrobot)
            {
                Vector3 a = ulookat.transform.forward;
                a.y = user_pitch;
                a.x = user_rot;
                input_sendit(new Myinput(a, my, me.pid, me.uid));
                send_changed();
            }

            if (respawn_time == 0)
            {
                Attack();
            }

            JumpAndGravity();
            GroundedCheck();
            robot_update();
            CameraRotation(); // should be able to rotate in midair.
            if (nhi % 10 == 1)
            {
                hilight();
                curwater = StylizedWater2.WaterObject.Find(me.get_pos(), false);
            }

            inwater = areweinwater();
            nhi++;
            dolook();
            domove();
            docorrections();
            do_action();
            if (Grounded)
            {
                walking_sound(_speed);
            }

            my.look = Vector3.zero; // so that AI doesn't pile up- new input looking at it
        }
        catch (Exception e)
        {
            World.Bigmsg("Exception: fp:update");
            World.Log("Exception: fpc {0} {1}", e.Message, e.StackTrace);
            World.crash_log("fpcupdate", e.Message, e.StackTrace);
        }
    }

    void dohints()
    {
        if (IsPlayer2) {
            return;
        }
        if (isrobot) {
            return; }
        if (!done_prompt && me.carrying_type(Otype.Sword) && !me.has_sword())
        {
            World.Bigmsg("Touch inventory to equip sword!");
            done_prompt = true;
        }
    }

    bool areweinwater()
    {
        if (curwater==null) {
            return false; }
        Vector3 p=me.get_pos();
        p.y+=0.5f; // head level
        Vector3 pp=StylizedWater2.Buoyancy.FindWaterLevelIntersection(p,Vector3.down,2);
        if (pp.y > p.y) {
            return true; }
        return false;
    }
    public void input_sendit(Myinput g)
    {
        if (g == null)
        {
            return;
        }

        if (g.changed(lastin) && Time.time-lastinsent>0.1f)
        {
            net.send_cmd("sendin", new Mymask(g).ToJson(), false);
            lastin = new Myinput(g);
            lastinsent=Time.time;
        }

        bool domv = g.move.magnitude > 0;
        if (lastmv.changed(transform.position, g, domv) || Time.time-lastmvsent>10)
        {
            if (Time.time - lastmvsent > 0.1f)
            {
                lastmv = new Mymove(transform.position, g.look, g.move, g.pid, g.uid);
                net.send_cmd("sendmv", lastmv.ToJson(), false);
                lastmvsent = Time.time;
            }
        }
    }

    public void setfreeze(bool x)
    {
        Log("Player got setfreeze event {0}",x);
        isfreeze=x;
    }

    float lastwalk=0;

    void walking_sound(float speed)
    {
        if (speed < 0.2f)
        {
            return;
        }

        if (Time.time - lastsound > 0.5)
        {
            if ((Time.time-lastwalk)*(speed/MoveSpeed) > 0.3f)
            {
                sounds.setvolume(0.1f);
                if (inwater)
                {
                    sounds.play(Clips.Swish);
                }
                else
                {
                    sounds.play(Clips.Walking);
                }
                lastwalk = Time.time;
            }
        }
    }

    void throw_grenade()
    {
        Vector3 at = get_pos();
        Vector3 fw = ulookat.transform.forward * 1f;
        at += fw;
        at.y++;
        fw.y = 0.5f;
        World.net_senddrop(new NewDrop("Grenade",World.next_uid(),at,World.get_pid(),Quaternion.identity,fw*10,true));
        me.useup_thing(Oname.Grenade);
        me.play_sound(Clips.Shoot);
    }

    bool attack_now()
    {
        if (my.attack && Time.time>attack_cooldown)
        {
            return true;
        }

        return false;
    }

    void attack_used()
    {
        attack_cooldown = Time.time + 0.1f;
        my.attack = false;
    }

    void Attack()
    {
        if (!IsPlayer2 || isrobot)
        {
            if (World.in_menu())
            {
                attack_used();
                return;
            }
            if (my.rot)
            {
                World.rotate();
                my.rot = false;
            }
            if (my.drop)
            {
                Log("Dropping one object");
                World.activate_only(0);
                my.drop = false;
            }

            if (my.pickup)
            {
                my.pickup = false;
                SwingSword(transform, true);
                return;
            }
        }

        if (my.block)
        {
            if (anim)
            {
                anim.SetTrigger("IsBlock");
            }

            my.block = false;
            me.blocking = true;
            blocking_stop = Time.time + 0.5f;
        }

        if (Grounded || !is_jet_activated())
        {
            if (attack_now())
            {
                attack_used();
                if (!IsPlayer2 && hasgrenade())
                {
                    throw_grenade();
                }

                if (lastout != null)
                {
                    if (!isaplayer(lastout))
                    {
                        SwingSword(transform, true);
                        Log("attack but selected so pickup instead");
                        return;
                    }
                }

                start_swing("Attack()");
            }
        }
    }

    /// <summary>
    /// Do a sword swing
    /// </summary>
    /// <param name="whence">Just to debug where called from either Attack or pickup in update() </param>
    void start_swing(string whence)
    {
        attack_used();
        if (Time.time-lastattack>0.3f)
        {
         SwingSword(transform, false);
         if (anim)
         {
             anim.SetTrigger("IsAttack");
         }
         lastattack=Time.time;
        }
    }

    void start_swing_old()
    {
        if (Time.time-lastattack>0.5f)
        {
            Log("my.attack was set, so hitting something");
            if (anim)
            {
                anim.SetTrigger("IsAttack");
            }

            play_sound(Clips.Swing);
            lastattack=Time.time;
        }
    }

    public void hilight()
    {
        float reach=SWORDLENGTH; // hilight to sword length
        if (IsPlayer2)
        {
            return;
        }

        RaycastHit hit;
        Vector3 headtop = transform.position;

        headtop.y += headheight;
        Vector3 fwd = ulookat.transform.forward; // sword direction
        fwd *= reach;

        if (myray(out hit))

        {
            Vector3 hitpoint = Vector3.zero;
            Transform tt = hit.transform;
            GameObject other=tt.gameObject;
            Outlinable m = other.GetComponent<Outlinable>();
            if (m == null)
            {
                m = other.GetComponentInChildren<Outlinable>();
            }

            if (!m && tt.parent)
            {
                tt=tt.parent;
                other=tt.gameObject;
                m = other.GetComponent<Outlinable>();
                if (m == null)
                {
                    m = other.GetComponentInChildren<Outlinable>();
                }

            }

            if (m)
            {
                if (m==lastout)
                {
                    return;
                }

                unhilight();
                dohilight(m,tt);
                lastout=m;
                isray=true;
                return;
            }
        }
        else
        {
            if (lastout && isray)
            {
                unhilight();
                isray=false;
                sphere_show();
            }
        }
    }

    public Outlinable find_outlineable(ref Transform t2)
    {
        GameObject other=t2.gameObject;
        Outlinable m = other.GetComponent<Outlinable>();
        if (m == null)
        {
            m = other.GetComponentInChildren<Outlinable>();
        }

        if (m==null && t2.parent)
        {
            t2 = t2.parent;
            other=t2.gameObject;
        }
        if (m==null) {
            m=other.GetComponent<Outlinable>();
        }
        if (m==null)
        {
            return null;
        }
        if (!m.enabled)
        { // an outline with m.enabled==false is still getting selected
            return null;
        }

        return m;
    }

    public bool isaplayer(Outlinable m)
    {
        if (!m)
        {
            return false;
        }
        SkinnedMeshRenderer sr=m.gameObject.GetComponent<SkinnedMeshRenderer>();
        if (sr)
        {
            return true;
        }
        return false;
    }

    void dohilight(Outlinable m, Transform t2)
    {
        selected_transform = t2;
        m.FrontParameters.Enabled = true;
        m.BackParameters.Enabled = false;
        look_timer = Time.time;
        if (World.auto_pickup_hit())
        {
            if (m != lastout && t2 && World.auto_pickup_hit())
            {
                sched_action(t2, "Onenter");
            }
        }
    }

    public void onenter(Collider other)
    {
        Transform tt = other.transform;
        GameObject ee=tt.gameObject;


        if (find_outlineable(ref tt))
        {
            touching_list.Add(ee);
            unhilight();
            sphere_show();
        }
    }

    public void onexit(Collider other)
    {
        GameObject ee=other.transform.gameObject;
        foreach (GameObject gg in touching_list)
        {
            if (entered == ee)
            {
                entered = null;
                if (isenter)
                {
                    unhilight();
                }

                isenter = false;
            }
        }

        foreach (GameObject gg in touching_list)
        {
            if (gg.GetInstanceID() == ee.GetInstanceID())
            {
                touching_list.Remove(gg);
                return;
            }
        }
    }

    public void sphere_show()
    {
        if (isray)
        {
            return;
        }

        for (;;)
        { // this loop will consume all of touching_list
            if (touching_list.Count == 0)
            {
                return;
            }

            GameObject gg = touching_list[0];
            while (gg==null) // clean out nulls. When an item is picked up, it disappears but stays in list
            {
                touching_list.RemoveAt(0);
                if (touching_list.Count==0)
                {
                    return;
                }
                gg=touching_list[0]; // try again.
            }
            Transform tt = gg.transform;
            Outlinable m = find_outlineable(ref tt);
            if (m)
            {
                if (isaplayer(m))
                {
                    touching_list.RemoveAt(0);
                    continue;
                }

                dohilight(m, tt);
                lastout = m;
                isenter = true;
                entered = gg;
                return;
            }
            touching_list.RemoveAt(0); // keep trying
        }
    }

    void sched_action(Transform t2, string whence)
    {
        if (action_time != 0 && action_time < Time.time)
        {
            if (action_transform == t2)
            {
                return;
            }
        }

        action_time = Time.time + 0.4f;
        action_transform = t2;
        if (action_transform != null)
        {
            Outlinable u = find_outlineable(ref action_transform);
            if (isaplayer(u))
            {
                action_isdone = true;
                start_swing("sched_action");
            }
        }
    }

    bool is_jet_activated()
    {
        if (me.activated == Oname.Jetpack)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Do refuel thing
    /// </summary>
    /// <param name="x">Fuel used so far this frame</param>
    /// <returns>has gas</returns>
    bool use_jetfuel(float x)
    {
        if (me.activated != Oname.Jetpack)
        {
            return false;
        }

        me.use_gas(x);
        if (me.get_gas() > 0)
        {
            return true;
        }

        return false;
    }

    void activated_do()
    {
        if (me.activated != Oname.None && !IsPlayer2)
        {
            World.gas_indicator = me.get_gas();
        }
    }

    bool isactivated(Oname name)
    {
        if (me.activated != name)
        {
            return false;
        }

        if (me.get_gas() > 0)
        {
            return true;
        }

        return false;
    }

    public void new_level()
    {
        action_time = 0;
        action_isdone = false;
        action_transform = null;
    }

    void do_action()
    {
        activated_do();
        if (action_time == 0)
        {
            return;
        }

        if (action_transform == null)
        {
            return;
        }

        if (action_time < Time.time)
        {
            if (!action_isdone)
            {
                Outlinable u = find_outlineable(ref action_transform);
                bool ispickup = true;
                if (isaplayer(u))
                {
                    ispickup = false;
                }

                do_pickup(action_transform, Vector3.zero, ispickup);
                unhilight();
            }

            action_wait = Time.time + 2.0f;
            action_time = 0;
            action_isdone = false;
        }
    }

    public void unhilight()
    {
        if (lastout)
        {
            lastout.FrontParameters.Enabled = false;
            lastout.BackParameters.Enabled = false;
            lastout = null;
            entered = null;
            isenter = false;
            selected_transform = null;
            isray = false;
            look_timer = 0;
        }
    }

    public Vector3 get_velocity()
    {
        return _controller.velocity;
    }

    private void LateUpdate()
    {
    }

    void GroundedCheck()
    {
        bool was_grounded=Grounded;
        // set sphere position, with offset
        Vector3 spherePosition;

        spherePosition = new Vector3(transform.position.x, transform.position.y + (GroundedRadius / 2), transform.position.z);
        GameObject groundball;
        groundball=transform.Find("groundball").gameObject;
        groundball.transform.position = spherePosition;
        Grounded = Physics.CheckSphere(spherePosition, GroundedRadius, GroundLayers,
            QueryTriggerInteraction.Ignore);

        if (!runmode)
        {
            was_grounded=!Grounded;
            runmode=true;
        }

        if (Grounded && !was_grounded)
        {
            isfrogging=false;
            isjetting=false;
        }

        if (!IsPlayer2)
        {
            if (Grounded && !was_grounded)
            {
                // crash
                Vector3 vv = get_velocity();
                float s=vv.magnitude;
                if (s>14 && (Time.time-last_crash) > 3)
                {
                    World.Log("Speed on impact {0} damage {1}", s, s*0.1f/20);
                    Nhit h=new Nhit(s*0.1f/20,Vector3.zero,Vector3.zero,me.uid,me.pid,me.isrobot ? 0 : World.store_mmr);
                    net.send_cmd("sendhit",h.ToJson(), true);
                    last_crash=Time.time;
                }
            }
        }

        if (anim==null)
        {
            anim = GetComponentInChildren<Animator>();
        }

        if (was_grounded!=Grounded && anim) {
            anim.SetBool("OnGround", Grounded);
        }

        if (!Grounded)
        {
            Vector3 v = get_velocity();
        }

        if (transform.position.y < -100)
        {
            Log("Player too deep, so bouncing");
            setpos(new Vector3(transform.position.x,200,transform.position.z));
        }
    }

    void FixedUpdate()
    {
    }

    void applyrot()
    {
        float add = 0;

        if (my.back)
        {
            add = 180;
        }

        if (user_rot > 360)
        {
            user_rot -= 360;
        }

        if (user_rot < -360)
        {
            user_rot += 360;
        }

        if (user_rot < -180)
        {
            user_rot += 360;
        }

        if (user_rot > 180)
        {
            user_rot -= 360;
        }

        user_pitch = ClampAngle(user_pitch, BottomClamp, TopClamp);
        if (World.is_touch())
        {
            user_pitch = ClampAngle(user_pitch, BottomClampTouch, TopClampTouch);
        }

        float x = user_pitch;
        if (clookat)
        {
            clookat.rotation = Quaternion.Euler(new Vector3(x, user_rot + add, 0));
        }

        if (ulookat)
        {
            ulookat.rotation = Quaternion.Euler(new Vector3(x, user_rot, 0));
        }
    }

    void CameraRotation()
    {
        if (World.in_menu())
        {
            return;
        }

        Vector3 m = my.look;
        if (!IsPlayer2)
        {
            my.look = Vector3.zero;
        }

        if (!disable_movelook)
        {
            if (ismovelook)
            {
                if (m == Vector3.zero)
                {
                    float my_y = m.y;

                    if (my.move.y < 0.6f || !Grounded)
                    {
                        m = my.move;
                    }
                    else
                    {
                        if (my.move.y < 0.9f || !Grounded)
                        {
                            m = (0.9f - my.move.y) / 0.6f * my.move;
                        }
                    }

                    if (!Grounded)
                    {
                        m = my.move;
                    }

                    m.y = my_y;
                }
            }
        }

        if (!isrobot)
        {
            float dt = Time.deltaTime * 30;
            float scale = 1;
            user_pitch += m.y * RotationSpeed * scale * dt;
            user_rot += m.x * RotationSpeed * scale * dt;
        }

        applyrot();
    }

    GameObject player;
    GameObject sword, rhand, lhand, shield;
    Vector3 move_dest;
    float move_till;
    float hit_time = 0;
    Vector3 hit_add = Vector3.zero;
    Vector3 move_add = Vector3.zero;
    int move_steps = 0;
    Rigidbody rb;
    bool flame_button_down = false;
    World w;
    public Animator anim;
    int isattackhash;
    int isjumphash;
    int speedhash;
    int ongroundhash;
    int isdeadhash;
    int ishithash;
    private Transform clookat;
    private Transform ulookat;
    float lastattack = 0; // double start protection

    Aplayer me;

    float blocking_stop;
    public float lastsent = 0;
    Sounds sounds;
    float respawn_time = 0; // delay for respawn. Only local player needs to respawn.
    Vector3 start_at;
    Vector3 turnto;
    Vector3 seeklook;
    float seekuntil = 0;
    Vector3 lastdir;
    private Quaternion mysworddir;

    LineRenderer line;
    LineRenderer line2;
    LineRenderer line3;
    Transform ctip;
    Transform ctrig;
    Transform ctrig2;

    Transform capsule = null;
    StylizedWater2.WaterObject curwater;
    Quaternion qdirwas=Quaternion.identity;

    Quaternion lookdir;

    Vector3 bodytarget;
    bool isfrogging = false;
    bool isjetting = false;
    Quaternion rotGoal;
    bool faceback;
    Vector3 average;
    bool isflame = false; // local player whether flame button is pressed
    bool wasflame = true; // broadcast flame state
    float totjet=0;
    float runtime=0;
    float BOOST_TIME=2; // Robot turbo boost
    Transform thebody;
    float heldback=0;

    int kmove;
    private float lastsound=0;
    private bool turnwalk=false;
    private float turntime=0;
    private bool isray;
    private bool isenter;
    private GameObject entered;
    private float reflex_time=0;
    private GameObject spurt=null,spurtpre;
    private enum RMODE { Idle, Seek, Chest, Wander, Last };
    private RMODE curmode = RMODE.Idle;
    private float r_lastmode=0;
    private float r_panic = 0; // escape before attack
    bool saidit=false,saidit2=false;
    bool domedkit=false;
    bool ispanic=false;
    public float game_started=0;

    float r_lastthink;
    bool inwater;
    int nhi;
    float jet_timer;
    float lastg;
    bool done_prompt;
    Myinput lastin;
    float lastinsent;
    Mymove lastmv;
    float lastmvsent;
    bool isfreeze;
    static Network net;
    Outlinable lastout;
    Transform selected_transform;
    float look_timer;
    float action_time;
    float action_wait;
    bool action_isdone;
    Transform action_transform;
    public float activated_ends;
    float activated_tot;
    float last_crash;
    Transform headaim;
    Vector3 uforward = Vector3.forward;
    Vector3 uright = Vector3.forward;
    List<GameObject> touching_list = new List<GameObject>();

    public static int touchmask = 264;
    static bool ismovelook = false;
    static bool cantouch = false;
    static float headheight = 1.15f;
    static bool disable_movelook = World.auto_pickup_hit();

    public void look_back(bool x)
    {
        faceback = x;
    }

    float flypitch()
    {
        int minx = -10;
        float ret = user_pitch - 45;

        if (user_pitch < -minx)
        {
            user_pitch = -minx;
        }

        return ret;
    }

    void dobody(Vector3 pdir, float turnspeed, bool isflame)
    {
        if (pdir == Vector3.zero)
        {
            return;
        }

        pdir.Normalize();
        pdir.y = 0;
        if (IsPlayer2)
        {
            turnspeed *= 4;
        }

        rotGoal = Quaternion.LookRotation(pdir);
        thebody.transform.rotation = Quaternion.Slerp(thebody.transform.rotation, rotGoal, turnspeed);
        if (wasflame != isflame)
        {
            wasflame = isflame;
            capsule.FindDeepChild("JetFlame").gameObject.SetActive(isflame);
        }
    }
    void docorrections() {
        if (hit_time>Time.time) {
            _controller.enabled=false;
            _controller.transform.position+=hit_add*Time.deltaTime;
            _controller.enabled=true;
            hit_add.y += Gravity*Time.deltaTime;
            if (hit_add.y<-20) {
                hit_add.y=-20;
            }
            if (hit_add.y<=0 && Grounded) {
                hit_add-=hit_add*Time.deltaTime*0.7f;
                hit_add.y=0;
            }
        }
        if (move_steps>0) {
            move_steps--;
            _controller.enabled=false;
            _controller.transform.position+=move_add;
            _controller.enabled=true;
        }
    }

    // return true if mode forward and no reverse
    bool isforward()
    {
        if (my.move.y > 0.1f)
        {
            return true;
        }

        return false;
    }

    void domove()
    {
        Vector3 endpos;
        float speed = my.run ? SprintSpeed : MoveSpeed;
        if (my.move.magnitude == 0) {
            speed=0;
            uforward=ulookat.transform.forward;
            uright=ulookat.transform.right;
        }
        uforward=ulookat.transform.forward;
        uright=ulookat.transform.right;

        if (respawn_time != 0)
        {
            speed = 0;
        }

        if (isrobot || me.isrobot) {
            speed=my.move.magnitude*MoveSpeed;
        }

        if (World.is_touch()) {
            speed*=my.move.magnitude; // walk run speed modulated by speed
        }

        if (inwater) {
            speed*=0.6f;
        }

        if (me.isrob)
        {
            if (my.move.magnitude == 0)
            {
                runtime -= Time.deltaTime;
                if (runtime < 0)
                {
                    runtime = 0;
                }
            }
            else
            {
                if (runtime < BOOST_TIME)
                { // first second is turbo
                    speed *= 1.5f;
                    runtime += Time.deltaTime;
                }
            }
        }

        float currentHorizontalSpeed = new Vector3(_controller.velocity.x, 0.0f, _controller.velocity.z).magnitude;
        if (anim)
        {
            anim.SetFloat(speedhash, currentHorizontalSpeed*walkscale);
        }

        float speedOffset = 0.1f;
        float speedmove = World.auto_pickup_hit() ? my.move.magnitude : 1;
        float rateScale = SpeedChangeRate;
        if (World.is_touch()) {
                rateScale*=20;
        }
        if (isfrogging && !Grounded) {
            speed*=3;
        }


        if (currentHorizontalSpeed < (speed - speedOffset) || currentHorizontalSpeed > (speed + speedOffset))
        {
            _speed = Mathf.Lerp(currentHorizontalSpeed, speed*speedmove,
                Time.deltaTime * rateScale);
        }
        else
        {
            _speed = speed;
        }

        _speed = Mathf.Round(_speed * 1000f) / 1000f;
        Vector3 move = new Vector3(my.move.x, 0.0f, my.move.y).normalized;
        if (isjetting) {
                move=new Vector3(0,0,my.move.y).normalized; // no strafing while jet
        }

        if (speed == 0) {
            if (turntime < Time.time) {
                turnwalk=false;
            }
            if (turnwalk) {
                Vector3 totarget=turnto-transform.position;
                if (totarget.magnitude > 1) {

                    totarget=totarget.normalized;
                    move=totarget;
                    _speed=MoveSpeed;
                }
                else {
                    turnwalk=false;
                }
            }
        }
        if (my.move != Vector2.zero) {
            move=uright*my.move.x+uforward*my.move.y; // movement direction
        }
        float deltaTimeMultiplier = Time.deltaTime;
        move.y = 0; // don't use gravity for y direction
        if (isfreeze)
        {
            _speed = 0;
            speed = 0;
        }

        endpos = move.normalized * (_speed * deltaTimeMultiplier) + new Vector3(0.0f, _verticalVelocity, 0.0f) * deltaTimeMultiplier;
        // move the player
        if (isjetting) {
            float mm=1; // lose height as you charge
            flypitch(); // no tilting upwards
            move = Quaternion.Euler(new Vector3(-35, user_rot, 0)) * Vector3.forward;
            move.Normalize();
            if (use_jetfuel(0)) {
                move.y*=28*mm;
            }
            move.x*=12;
            move.z*=12;
            if (isflameon()) {
                use_jetfuel(deltaTimeMultiplier*0.1f);
            }
            else {
                move=Vector3.zero;
            }
            totjet+=deltaTimeMultiplier;
            if (totjet > 0.5f && World.is_touch() && !World.islook) {
                my.isjet=false;
                totjet=0;
            }
            endpos=2*move+new Vector3(0,Gravity*mm,0f);
            endpos*=deltaTimeMultiplier;
            Vector3 keep=new Vector3(average.x,0,average.z);
            keep*=deltaTimeMultiplier/3;
            average-=keep;
            average+=endpos;
            if (average.y > 20) {
                average.y=20;
            }
            endpos=average*deltaTimeMultiplier;
        }
        else {
            totjet=0;
            average=new Vector3(0,_verticalVelocity,0);
        }

        _controller.Move(endpos);
    }

    public void setjumping(float x)
    {
        _verticalVelocity = x;
        if (anim)
        {
            anim.SetTrigger(isjumphash);
        }
    }

    void JumpAndGravity()
    {
        if (Grounded)
        {
            _fallTimeoutDelta = FallTimeout;
            if (_verticalVelocity < -4)
            {
                _verticalVelocity = -4; // stick to the ground
            }

            if (my.jump && _jumpTimeoutDelta <= 0)
            {
                if (IsPlayer2)
                {
                    Log("p2: Acting on jump");
                }

                if (anim)
                {
                    anim.SetTrigger(isjumphash);
                }

                my.jump = false;
                _verticalVelocity = Mathf.Sqrt(JumpHeight * -2f * Gravity);
                if (isforward() && isactivated(Oname.Frog))
                {
                    _verticalVelocity *= 3;
                    me.use_gas(0.2f);
                    isfrogging = true;
                }
            }

            if (_jumpTimeoutDelta >= 0)
            {
                _jumpTimeoutDelta -= Time.deltaTime;
            }
        }
        else
        {
            _jumpTimeoutDelta = JumpTimeout;
            if (_fallTimeoutDelta >= 0)
            {
                _fallTimeoutDelta -= Time.deltaTime;
            }

            if (!isjetting && isflameon() && isactivated(Oname.Jetpack))
            {
                isjetting = true;
            }

            if (my.jump)
            {
                my.jump = false;
                GroundedCheck();
            }

            if (isfrogging && _verticalVelocity < -GLIDE_DROP)
            {
                _verticalVelocity = -GLIDE_DROP; // glide down
            }
        }

        if (_verticalVelocity > -_terminalVelocity)
        {
            _verticalVelocity += Gravity * Time.deltaTime;
        }
    }

    static float ClampAngle(float lfAngle, float lfMin, float lfMax)
    {
        if (lfAngle < -360f)
        {
            lfAngle += 360f;
        }

        if (lfAngle > 360f)
        {
            lfAngle -= 360f;
        }

        return Mathf.Clamp(lfAngle, lfMin, lfMax);
    }

    void dolook()
    {
        Vector3 loc;
        if (!World.look_enabled())
        {
            return;
        }

        if (!thebody)
        {
            newskin();
        }

        if (respawn_time!=0)
        {
            return;
        }

        if (headaim==null)
        {
            headaim=transform.FindDeepChild("HeadAim");
        }

        if (capsule==null)
        {
            capsule=transform.Find("Capsule");
        }
        float diffmove=0;
        Quaternion rot;
        float cy=capsule.transform.rotation.eulerAngles.y;
        if (cy < -180) {
            cy += 360;
        }

        if (cy > 180) {
            cy -= 360;
        }

        diffmove=user_rot-cy; // diff between
        bodytarget = Vector3.zero;
        if (diffmove > 360)
        {
            diffmove -= 360;
        }

        if (diffmove < -180)
        {
            diffmove += 360;
        }

        if (diffmove > 180)
        {
            diffmove -= 360;
        }

        float up_look=user_pitch;
        bodytarget = uright * 0 + uforward * 1;
        rot = Quaternion.Euler(new Vector3(up_look, user_rot, 0));
        Quaternion wdir;
        wdir = Quaternion.Euler(new Vector3(up_look, user_rot, 0));
        faceback=my.back;
        if (faceback)
        {
            wdir*=Quaternion.Euler(0,180,0); // back
        }

        if (my.move.magnitude != 0)
        {
            Vector3 move = uright * my.move.x + uforward * my.move.y; // movement direction
            move.Normalize();

            wdir= Quaternion.LookRotation(move);
            Vector3 flat=uforward;
            flat.y=0;
            move = uright * my.move.x + flat * my.move.y; // movement direction
            move.Normalize();
            mysworddir=Quaternion.LookRotation(move);
        }
        else
        {
            Vector3 flat=uforward;
            Vector3 uf2=uright * 0 + flat * 1; // movement direction
            uf2.Normalize();
            mysworddir=Quaternion.LookRotation(uf2);
        }
        lookdir=rot;

        Quaternion dirnext=Quaternion.Slerp(qdirwas,wdir,0.1f);
        qdirwas=dirnext;

        loc = transform.position;
        loc.y += headheight;

        Vector3 there = loc + rot*(Vector3.forward*3);
        Vector3 armdest = loc + rot*(Vector3.forward*1.8f);
        Vector3 chest = loc + rot*(Vector3.forward*1.5f);
        chest.y-=(headheight * 0.7f);
        Vector3 lookhere = loc + dirnext*(Vector3.forward*3);

        headaim.SetPositionAndRotation(lookhere,Quaternion.identity);
        if (line != null)
        {
            Vector3 here=loc+ mysworddir* Vector3.forward*3;
            Vector3[] pts = new Vector3[2];
            pts[0] = loc;
            pts[1] = here;
            line.SetPositions(pts);
            here=loc+ mysworddir*Quaternion.Euler(0, 10, 0) * Vector3.forward*3;
            pts[1] = here;
            line2.SetPositions(pts);
            here=loc+ mysworddir*Quaternion.Euler(0, -10, 0) * Vector3.forward*3;
            pts[1] = here;
            line3.SetPositions(pts);


        }

        if (ctip!=null)
        {
            ctip.position = there;
        }

        if (ctrig!=null)
        {
            ctrig.position = armdest;
        }

        if (ctrig2!=null)
        {
            ctrig2.position = chest;
        }


        if (IsPlayer2 && my.move.magnitude == 0)
        { // robot, no movement, so rotate body
            bodytarget = ulookat.transform.right * 0 + ulookat.transform.forward * 1;
        }
        if (isjetting) {
            if (isflameon()) {
                isflame=true;
            }
            else {
                isflame=false;
            }
        }
        else {
            isflame=false;
        }
        if (!use_jetfuel(0)) {
            isflame=false;
        }
        float turnAngle = Math.Abs(Quaternion.Angle(thebody.transform.rotation, dirnext));
        if ((my.move.magnitude == 0 && turnAngle>80) || wasflame!=isflame)
        {
            dobody(bodytarget, 0.05f,isflame);
        }
        else
        {
            dobody(uright * my.move.x + uforward * my.move.y, 0.15f,isflame);
        }
    }

    public void set_height(float f)
    {
        float x=base.transform.position.x;
        float z=base.transform.position.z;
        RaycastHit hit;
        Ray ray = new Ray(new Vector3(x,1000,z),Vector3.down);

        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            setpos(new Vector3(base.transform.position.x,hit.point.y + f,base.transform.position.z));
        }
    }

    private void OnDrawGizmosSelected()
    {
        Color transparentGreen = new Color(0.0f, 1.0f, 0.0f, 0.35f);
        Color transparentRed = new Color(1.0f, 0.0f, 0.0f, 0.35f);

        if (Grounded)
        {
            Gizmos.color = transparentGreen;
        }
        else
        {
            Gizmos.color = transparentRed;
        }

        // when selected, draw a gizmo in the position of, and matching radius of, the grounded collider
        Gizmos.DrawSphere(
            new Vector3(transform.position.x, transform.position.y - GroundedRadius, transform.position.z),
            GroundedRadius);
    }

    List<Myinput> inlist = new List<Myinput>();
    List<Mymask> inlistmask = new List<Mymask>();

    public void setmask(Mymask m)
    {
        inlistmask.Add(m);
    }

    public void setinput(Myinput m)
    {
        inlist.Add(m);
    }

    public void setmove(Mymove m)
    {
        me.alive = Time.time;
        if (IsPlayer2)
        {
            my.move = m.mv;
            user_pitch = m.look.y;
            user_rot = m.look.x;
            applyrot();
            m.look.y = 0;
            my.look = Vector2.zero;
        }

        if (_controller == null)
        {
            return;
        }

        if (_controller.transform == null)
        {
            return;
        }

        Vector3 there = m.at - _controller.transform.position;
        if (there.y < 0.1f)
        { // floating point errors
            there.y = 0;
        }

        move_add = there / 10;
        move_steps = 10;
    }

    public void setposslow(Vector3 at)
    {
        if (_controller == null)
        {
            return;
        }

        if (_controller.transform == null)
        {
            return;
        }

        Vector3 there = at - _controller.transform.position;
        if (there.y < 0.1f)
        { // floating point errors
            there.y = 0;
        }

        move_add = there / 10;
        move_steps = 10;
    }

    public void setpos(Vector3 at)
    {
        if (_controller)
        {
            _controller.enabled = false;
            _controller.transform.position = at;
            _controller.enabled = true;
        }
        else
        {
            start_at = at;
        }
    }

    public void SetHealth(float health)
    {
        if (healthbar)
        {
            healthbar.SetHealth(health);
        }

        if (respawn_time > 0 && health > 0.4f)
        {
            backtolife();
        }
    }

    public void backtolife()
    {
        respawn_time = 0;
        if (anim)
        {
            anim.SetBool(isdeadhash, false);
        }

        me.backtolife();
        World.send_me();
    }

    public void SetPlayerName(string x)
    {
        if (playername)
        {
            playername.text = x;
        }
    }

    public void SetDead(bool t)
    {
        if (respawn_time == 0)
        {
            World.Log("setdead {0} isrob={1} set={2} ", me.username, me.isrob, t);
            if (t)
            {
                if (anim)
                {
                    anim.SetBool(isdeadhash, true);
                }

                respawn_time = Time.time + 180;
                if (!IsPlayer2 && !me.isrob)
                {
                    World.sendmsg(string.Format("[{0}: I'm down, bring a med pack!", me.username));
                }

                if (me.isrob)
                {
                    respawn_time = Time.time;
                } // immediate respawn

                if (!IsPlayer2 || isrobot)
                {
                    me.drop_all();
                }

                if (!me.isghost)
                {
                    if (IsPlayer2)
                    {
                        World.Log("dead: Play cannon");
                        me.play_cannon();
                    }
                }
            }
        }
    }

    public void play_sound(Clips thesound)
    {
        lastsound=Time.time;
        sounds.setvolume(1.0f);
        sounds.play(thesound);
    }

    public void addforce(Vector3 hitdir, float htime)
    {
        hit_add = hitdir;
        hit_time = Time.time + htime;
    }

    public void dohit(float hitamount, Vector3 hitdir, Vector3 hitpoint)
    {
        hitdir = hitdir.normalized * 0.6f;
        hitdir.y = Mathf.Sqrt(-1.4f * Gravity);
        addforce(hitdir, 1);
        me.add_stats_hitme();
        bloodspurt(hitpoint);
        sounds.transform.position=transform.position;
        if (hitamount < 0)
        {
            play_sound(Clips.Heal);
        }
        else
        {
            if (World.get_pid()==me.pid)
            { // tell ME that
                play_sound(Clips.Mehit);
                World.Bigmsg("Ouch");
            }
            else
            {
                play_sound(Clips.Hit);
            }
        }

        if (anim)
        {
            anim.SetTrigger(ishithash);
        }
        Log("hit anim starteed");
        if (hitamount > 0 && isrobot)
        {
            robot_panic();
            robot_revenge();
        } // do revenge
    }


    public void do_touch(Vector2 at)
    {
        if (!cantouch) {
            return;
        }
        RaycastHit hit;
        float camera_dist = 20;
        Transform cam = _mainCamera.transform;
        Ray ray = thecamera.ScreenPointToRay(at);
        Vector3 dir = ray.direction;
        if (Physics.Raycast(cam.position, dir, out hit, camera_dist))
        {
            Vector3 diff = hit.point - transform.position;
            if (diff.magnitude > SWORDLENGTH+2)
            {
                return;
            }

            diff = diff.normalized;
            if (hit.transform.gameObject.layer == 8 || hit.transform.gameObject.layer == 3)
            {
                Vector3 hitpoint = Vector3.zero;
                if (hit.transform.parent)
                {
                    hitpoint = cam.position + dir*hit.distance - hit.transform.parent.transform.position;
                }

                bool ispickup = true;
                if (hit.transform.name == "Capsule")
                {
                    ispickup = false;
                }

                Transform tt = hit.transform;
                if (!ispickup)
                {
                    if (tt.parent)
                    {
                        tt = tt.parent;
                    }
                }

                if (tt)
                {
                    if (tt==me.go.transform)
                    {
                        return;
                    }
                }

                if (!ispickup)
                {
                    seeklook = hit.point - me.get_pos();
                    seekuntil = Time.time + 1;
                    start_swing("do_touch");
                }

                if (ispickup)
                {
                    Clips c = World.hit(me, tt, dir, hitpoint, ispickup, 0);
                    play_sound(c);
                }
            }
        }
    }


    void say_rob(Clips c)
    {
        Aplayer t=World.get_me();
        if (t.said_rob)
        {
            return;
        }

        if (c == Clips.Hit && Mode.gamemode() == Mode.GameMode.Play && !t.said_rob)
        {
            if (!t.isrobot && t.isrob)
            {
                World.Bigmsg("*I lied, You are the victim!");
                World.Bigmsg("Kill Everyone!");
                World.Killmsg("Kill Everyone!");
                Mode.everyone_kill(t.username);
            }
            t.said_rob = true;
        }
    }

    public void do_pickup(Transform hit, Vector3 hitpoint, bool ispickup)
    {
        Vector3 dir = ulookat.transform.forward*3;
        if (hit == null)
        {
            return;
        }

        Clips c = World.hit(me, hit, dir, hitpoint, ispickup, me.hitsize());
        say_rob(c);
        play_sound(c);
        if (!ispickup)
        {
            me.add_stats_swing();
        }
        else
        {
            unhilight();
            sphere_show();
        }
    }

    /// <summary>
    /// Get hit by arm and sword. Logics is - aim for body, then if no hit, try above and below the body
    /// </summary>
    /// <param name="hit">return what we hit</param>
    /// <returns>if true, returns what we hit, else missed</returns>
    public bool myray(out RaycastHit hit)
    {
        float reach=SWORDLENGTH; // hilight to sword length
        LayerMask mask = touchmask;
        Vector3 headtop;
        headtop = transform.position;
        headtop.y += headheight;
        Vector3 fwd = mysworddir*Vector3.forward;
        headtop += fwd*0.1f;
        fwd = fwd * reach; // sword length and direction
        bool didhit = Physics.Raycast(headtop, fwd, out hit, reach, mask);
        if (!didhit)
        {
            fwd = mysworddir*Quaternion.Euler(new Vector3(0, 10, 0)) * Vector3.forward*reach;
            didhit = Physics.Raycast(headtop, fwd, out hit, reach, mask);
            if (!didhit)
            {
                fwd = mysworddir*Quaternion.Euler(new Vector3(0, -10, 0)) * Vector3.forward*reach;
                didhit = Physics.Raycast(headtop, fwd, out hit, reach, mask);
            }
        }

        if (!didhit)
        { // short ray from look direction
            fwd=lookdir*Vector3.forward;
            headtop += fwd*0.1f;
            fwd = fwd * reach; // sword length and direction
            didhit = Physics.Raycast(headtop, fwd, out hit, reach, mask);
        }

        return didhit;
    }

    public void SwingSword(Transform methis, bool ispickup)
    {
        RaycastHit hit;
        float reach=SWORDLENGTH; // hilight to sword length

        dohints();
        if (!isrobot)
        {
            if (IsPlayer2)
            {
                Log("fail swing due to !robot");
                return;
            }
        }

        if (me.isghost)
        {
            Log("fail swing due to isghost");
            return;
        }

        Log("Swingsword function {0}", ispickup ? "Pickup" : "hit");
        Vector3 headtop = transform.position;
        headtop.y += headheight;
        Vector3 fwd = ulookat.transform.forward;
        fwd = fwd * reach;
        if (myray(out hit))

        {
            Transform tt=hit.transform;
            if (!ispickup)
            {
                if (tt.parent)
                {
                    tt = tt.parent;
                }
            }

            Vector3 hitpoint = Vector3.zero;
            hitpoint = headtop + fwd.normalized*hit.distance - tt.position;
            do_pickup(tt, hitpoint, ispickup);
        }
        else
        {
            if (ispickup) {
                if (lastout!=null) {
                    Vector3 hitpoint=Vector3.zero;
                    do_pickup(selected_transform,hitpoint,ispickup);
                }
            }
            else {
                if (lastout!=null) {
                    Vector3 hitpoint=Vector3.zero;
                    Clips c = World.hit(me, lastout.gameObject.transform, fwd, hitpoint, ispickup, me.hitsize());
                    play_sound(c);
                    say_rob(c);
                }
                else {
                    play_sound(Clips.Swing);
                    me.add_stats_swing();
                }
            }
        }
    }

    void bloodspurt(Vector3 at)
    {
        if (spurtpre==null)
        {
            spurtpre = Resources.Load("Prefabs/Blood1", typeof(GameObject)) as GameObject;
        }

        if (spurt==null)
        {
            spurt=Instantiate(spurtpre,Vector3.zero,Quaternion.identity,transform);
        }

        spurt.transform.localPosition=at;
        ParticleSystem po = spurt.GetComponent<ParticleSystem>();
        if (po==null)
        {
            po = spurt.GetComponentInChildren<ParticleSystem>();
        }

        po.Play();
    }

    void robot_revenge()
    {
        Log("Setting revenge mode (seek)");
        if (UnityEngine.Random.Range(1,3)==1)
        {
            curmode=RMODE.Seek;
        }
        World.Log("robot:set {0}",curmode);
    }

    void robot_panic()
    {
        Log("Setting robot_panic ");
        r_panic = Time.time+7;
        reflex_time = Time.time+1;
        robot_escape();
    }

    void robot_escape() {
        robot_seek_player();
        robot_setrot(robot_rot+180,"escape");

    }
    void anyone_injured()
    {
        if (me.isonground || me.isghost) {
            return; }
        World.Log("Anyone injured {0} doheal={1} isrob={2}", me.username, doheal, me.isrob);
        if (!doheal)
        {
            if (!me.isrob)
            { // leave medkit for rob
                float dist;
                Aplayer who = World.find_nearest(transform.position, out dist, me, true, true);
                if (who == null)
                {
                    World.Log("Nearest injured null");
                }
                else
                {
                    if (!saidit)
                    {
                        World.Warn("{0}: I see an injured person",me.username);
                    }
                    saidit=true;
                }
                if (who != null)
                {
                    if (me.carrying_thing(Oname.Medkit))
                    {
                        doheal = true;
                        domedkit=false;
                        me.activate_medkit();
                        return;
                    }
                    domedkit=true;
                    if (!saidit2)
                    {
                        World.Warn("Drat I have no medkit!");
                    }
                    saidit2=true;
                    curmode=RMODE.Chest;
                }
            }
        }
    }

    void robot_mode()
    {
        if (Time.time < r_panic)
        {
            ispanic=true;
        }
        else
        {
            ispanic=false;
        }

        if (Time.time > r_lastmode)
        {
            RMODE lastmode = curmode;
            curmode = (RMODE)UnityEngine.Random.Range(1,(int)RMODE.Last);
            if (me.isrob && UnityEngine.Random.Range(1,3)==1 ) {
                curmode=RMODE.Seek;     // turn into killer
            }
            if (ispanic)
            {
                r_lastmode = Time.time + UnityEngine.Random.Range(1,4);
                curmode=RMODE.Wander; // faster, more reckless
                if (UnityEngine.Random.Range(1,3)==1)
                {
                    curmode=RMODE.Seek; // faster, more reckless
                }

                if (me.isrob && UnityEngine.Random.Range(1,3)==1 ) {
                        curmode=RMODE.Seek;     // turn into killer
                }
            }
            else
            {
                r_lastmode = Time.time + UnityEngine.Random.Range(3,14);
            }

            if (lastmode != RMODE.Chest && !me.has_sword())
            {
                curmode = RMODE.Chest;  // make sure we get one
            }

            if (!ispanic && !me.has_sword())
            {
                if (Time.time-game_started < 12) {
                    curmode = RMODE.Chest; // force a timeout, 12 secs
                }
            }
            World.Log("robot: {0} {1}s gs={2} sword={3}",curmode,r_lastmode-Time.time,Time.time-game_started,me.has_sword(),ispanic );
        }

        if (me.isonground)
        {
            curmode = RMODE.Idle;
        }

        { // forward
            my.look = Vector2.zero;
            my.move.x = 0; // no turning
            my.move.y = 1; // forward
            my.move.y = 0.8f;
            if (ispanic) {
                my.move.y = 1.2f;
            }
            anyone_injured();
            if (doheal) {
                robot_seek_injured();
            }
            else {
                switch (curmode)
                {
                case RMODE.Seek:
                    me.activate_weapons();  // may aswell, to save gas
                    robot_seek_player();
                    break;
                case RMODE.Chest:
                    robot_seek_chest();
                    break;
                case RMODE.Wander:
                    robot_wander();
                    break;
                case RMODE.Idle:
                    my.move.y = 0;
                    break;
                }
            }
        }

        Log("robot: robot_mode {0}, dir={1} speed = {2}", curmode, user_rot, my.move);
    }

    // turn every 1/2 second, random local dir
    void robot_wander()
    {
        if (UnityEngine.Random.Range(0,10) > 5)
        {
            robot_setrot(robot_rot+UnityEngine.Random.Range(-30,30),"wander");
            user_pitch = UnityEngine.Random.Range(-30,20);
        }
    }

    void seek_object(Vector3 dir, float rate)
    {
        dir.y = 0;
        dir.Normalize();

        Quaternion rot2 = Quaternion.LookRotation(dir, Vector3.up);
        rot2 = Quaternion.Slerp(Quaternion.Euler(new Vector3(user_pitch,user_rot,0)),rot2,rate*Time.deltaTime);
        robot_setrot (rot2.eulerAngles.y,"seekobject");
    }

    void robot_seek_injured()
    {
        float dist;
        Aplayer who = World.find_nearest(transform.position, out dist, me, true, true);
        if (who == null)
        {
            Log("nearest: Could not find nearest human");
            return; // strange - first time nearest is null
        }

        Vector3 diff = who.get_pos() - transform.position;
        diff.y = 0;
        diff.Normalize();
        Quaternion rot2 = Quaternion.LookRotation(diff, Vector3.up);
        robot_setrot (rot2.eulerAngles.y,"seekinjured");
        user_pitch = 0;
        if (dist < 3)
        {
            me.activate_medkit();
            my.attack = true;
            doheal = false;
            my.move.x = 0;
        }

        if (dist < 1)
        {
            my.move.y = -1; // back off
        }
    }

    void robot_seek_player()
    {
        float dist;
        Aplayer who = World.find_nearest(transform.position, out dist, me, true, false);
        if (who == null)
        {
            Log("nearest: Could not find nearest human");
            return; // strange - first time nearest is null
        }

        Vector3 diff = who.get_pos() - transform.position;
        // Get a directional vector from us to the target
        diff.y = 0;
        // Find the Angle between the directional vector and the z axis.
        diff.Normalize();
        Quaternion rot2 = Quaternion.LookRotation(diff, Vector3.up);
        robot_setrot (rot2.eulerAngles.y,"seekplayer");
        user_pitch = 0;
        if (dist < 3)
        {
            if (Time.time > reflex_time)
            {
                my.attack = true;
            }

            my.move.x = 0.1f;
        }

        if (dist < 1)
        {
            my.move.y = -1; // back off
        }
    }

    public void robot_startgame() {
        Log("Game_started event");
        if (!me.isrobot) {
            return;
        }
        game_started=Time.time;
    }
    float robot_rot;
    float robot_step;

    void robot_setrot(float x, string whence) {
        robot_rot=x;
        if (robot_rot > 180)
        {
            robot_rot -= 360;
        }

        if (robot_rot < -180)
        {
            robot_rot += 360;
        }

        robot_step=robot_rot-user_rot;
    }

    void robot_update() {
        float amount = robot_step*Time.deltaTime;
        if (amount != 0) {
            user_rot+=amount;
            if (Math.Abs(user_rot-robot_rot)<1) {
                user_rot=robot_rot;
                robot_step=0;
            }
        } // move towards robot_rot
    }

    void robot_seek_chest()
    {
        float dist, dist3;
        GameObject mychest = World.find_chest(transform.position, out dist);
        Anitem anysword = World.find_sword(transform.position, out dist3,domedkit);
        if (mychest == null)
        {
            return; // error
        }

        Vector3 diff = mychest.transform.position - transform.position;
        if (anysword!=null)
        {
            if (anysword.oname==Oname.Medkit)
            {
                if (!me.carrying_thing(Oname.Medkit))
                {
                    if (dist3 < 20)
                    {
                        diff = anysword.go.transform.position - transform.position;
                        dist = dist3;
                    }
                }
            }
            else if (!me.has_sword() && dist3<dist*2)
            {
                diff = anysword.go.transform.position - transform.position;
                dist = dist3;
            }
        }

        // Get a directional vector from us to the target
        diff.y = 0;
        // Find the Angle between the directional vector and the z axis.
        diff.Normalize();
        Quaternion rot2 = Quaternion.LookRotation(diff, Vector3.up);
        robot_setrot (rot2.eulerAngles.y,"seekchest");
        if (dist < 2)
        {
            my.move.x = 0;
        }

        user_pitch = 0;
        if (dist < 6)
        {
            user_pitch = 20;
            my.pickup = true;
            my.move.y = 0.8f;
        }

        if (dist < 5)
        {
            my.move.y = 0.6f;
        }

        if (dist < 4)
        {
            my.move.y = 0.3f;
            user_pitch = 20;
        }

        if (dist < 3)
        {
            my.move.y = 0.1f;
            user_pitch = 30;
        }

        if (dist < 1)
        {
            my.move.y = -1; // back off
            user_pitch = 0;
        }
    }

    void robot_input() {
        if (Time.time-r_lastthink>1) {
            r_lastthink=Time.time;
            robot_mode(); // change modes
        }
    }

    public void reset_player()
    {
        saidit=false;
        saidit2=false;
        domedkit=false;
    }
}
