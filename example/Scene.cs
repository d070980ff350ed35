// The game's scene, built on the engine stand-in as the engine would load it: the prefabs the scripts
// instantiate, the maps they load, and the objects they find by name or tag or that Uistuff's fields
// point at. The example and the tests build it with Scene.build().
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using StarterAssets;
using EPOOutline;
using VisualDesignCafe.Rendering.Nature;

public static class Scene
{
    /// <summary>
    /// Registers the prefabs and maps, then makes the scene; its scripts start at the next frame.
    /// </summary>
    public static void build()
    {
        player();
        item("Chest", 1, typeof(Chest), typeof(Animator));
        item("Grenade", 0.3f, typeof(Grenade)).GetComponent<SphereCollider>().isTrigger = true;
        item("Ball", 0.5f);
        // The rest that chests drop and players carry; a player's hand holds a copy of the same prefab.
        foreach (Oname o in new[] { Oname.Sword_copper, Oname.Sword_steel, Oname.Sword_diamond, Oname.Shield_wood,
            Oname.Shield_diamond, Oname.Diamond, Oname.Apple, Oname.Frog, Oname.Jetpack, Oname.Medkit })
            item(o.ToString(), 0.5f);
        prefab("Blood1", typeof(ParticleSystem));
        // The skins that World.apply_skins puts on a player (next_char's, and the ghost's after a respawn).
        foreach (string skin in new[] { "Player_b", "Player_c", "19_zombie_man" })
            make("Body", prefab(skin), typeof(SkinnedMeshRenderer));
        GameObject slot = prefab("topleft", typeof(ButtonDrag), typeof(Image));
        make("txt", slot, typeof(TextMeshProUGUI));
        make("txt2", slot, typeof(TextMeshProUGUI));
        foreach (string map in new[] { "Lobby", "Map1", "Map2", "Map3" })
            Engine.RegisterScene(map, () => load_map(map));

        // World first: its Start makes the local player before Uistuff's Start calls World.setip.
        make("World", null, typeof(World), typeof(Network));
        GameObject cam = make("Main Camera", null, typeof(Camera), typeof(NatureRendererCameraSettings));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 2, -5);
        GameObject carry = make("CanvasTarget", null, typeof(Carrying2d));
        carry.GetComponent<Carrying2d>().canvas = carry;
        make("InterstitialAdsButton", null, typeof(Button), typeof(InterstitialAdsButton));
        GameObject joy = make("UI_Canvas_StarterAssetsInputs_Joysticks", null, typeof(UICanvasControllerInput));

        GameObject canvas = make("Canvas", null);
        Uistuff ui = canvas.AddComponent<Uistuff>();
        ui.joystick_look = make("JoystickLook", joy);
        ui.joystick_attack = make("JoystickAttack", joy);
        ui.maincamera = cam;
        ui.mainmenu = make("MainMenu", canvas);
        make("b_quitkill", ui.mainmenu, typeof(TextMeshProUGUI));
        make("b_touch", ui.mainmenu, typeof(Button));
        ui.playmenu = make("PlayMenu", canvas);
        ui.saymenu = make("SayMenu", canvas);
        ui.optionsmenu = make("OptionsMenu", canvas);
        ui.tdropdown = make("Quality", ui.optionsmenu, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        ui.slider = make("Volume", ui.optionsmenu, typeof(Slider)).GetComponent<Slider>();
        ui.namepanel = make("NamePanel", canvas);
        ui.tinput = make("tinput", ui.namepanel, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        ui.teampanel = make("TeamPanel", canvas);
        ui.teamid = make("teamid", ui.teampanel, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        ui.serverpanel = make("ServerPanel", canvas);
        ui.server_ip = make("server_ip", ui.serverpanel, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        ui.startmenu = make("StartMenu", canvas);
        ui.votepanel = make("VotePanel", canvas);
        for (int i = 1; i <= 3; i++)
            make("num." + i, ui.votepanel, typeof(TextMeshProUGUI));
        ui.continuepanel = make("ContinuePanel", canvas);
        // Its label is set while the panel is hidden, so it shows only when the game ends.
        ui.continuepanel.SetActive(false);
        make("Continue", ui.continuepanel, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().text = "Continue to the next game?";
        ui.scorepanel = make("ScorePanel", canvas);
        make("Scores", ui.scorepanel, typeof(TextMeshProUGUI));
        ui.msgs = make("Msgs", canvas);
        make("Messages", ui.msgs, typeof(TextMeshProUGUI));
        ui.bigmsg = make("Bigmsg", canvas);
        make("Big message", ui.bigmsg, typeof(TextMeshProUGUI));
        make("NoticeMsg", make("Notices", canvas, typeof(Image)), typeof(TextMeshProUGUI));
        make("Killmsgtxt", make("Killmsg", canvas), typeof(TextMeshProUGUI));
        make("Esc", canvas, typeof(Button));
    }

    /// <summary>
    /// A new object under parent (none: the scene's root) with those components.
    /// </summary>
    static GameObject make(string name, GameObject parent, params Type[] components)
    {
        GameObject g = new GameObject(name);
        if (parent)
            g.transform.SetParent(parent.transform, false);
        foreach (Type t in components)
            g.AddComponent(t);
        return g;
    }

    /// <summary>
    /// Resources.Load("Prefabs/name"): registered before its components are added, so none wakes.
    /// </summary>
    static GameObject prefab(string name, params Type[] components)
    {
        GameObject g = new GameObject(name);
        Engine.Register("Prefabs/" + name, g);
        foreach (Type t in components)
            g.AddComponent(t);
        return g;
    }

    /// <summary>
    /// A floating item (World.Floatit): a Rigidbody, Floating, and a collider on layer 8 that the
    /// player's ray (FirstPersonController.touchmask) and triggers meet, outlined when aimed at.
    /// </summary>
    static GameObject item(string name, float radius, params Type[] components)
    {
        GameObject g = prefab(name, components.Concat(new[] { typeof(Rigidbody), typeof(Floating), typeof(Outlinable), typeof(SphereCollider) }).ToArray());
        g.layer = 8;
        g.GetComponent<SphereCollider>().radius = radius;
        return g;
    }

    /// <summary>
    /// Prefabs/Player, also the default skin: the components and children that FirstPersonController
    /// and Aplayer look up.
    /// </summary>
    static void player()
    {
        GameObject p = prefab("Player", typeof(CharacterController), typeof(PlayerInput), typeof(StarterAssetsInputs),
            typeof(AudioSource), typeof(Sounds), typeof(Animator), typeof(FirstPersonController));
        p.GetComponent<PlayerInput>().currentControlScheme = "KeyboardMouse";
        p.GetComponent<Sounds>().clips = Enumerable.Range(0, (int)Clips.None).Select(i => new AudioClip()).ToList();
        FirstPersonController fp = p.GetComponent<FirstPersonController>();
        fp.healthbar = make("HealthBar", p, typeof(HealthBar), typeof(Slider)).GetComponent<HealthBar>();
        fp.healthbar.slider = fp.healthbar.GetComponent<Slider>();
        fp.playername = make("Player name", p, typeof(TextMeshProUGUI), typeof(Billboard)).GetComponent<TMP_Text>();
        make("PlayerCameraRoot", p).transform.localPosition = new Vector3(0, 1.4f, 0);
        make("ulookat", p).transform.localPosition = new Vector3(0, 1.15f, 0);
        make("groundball", p);
        make("Tip", p);
        foreach (string t in new[] { "Trigger", "Trigger2" })
        {
            GameObject trig = make(t, p, typeof(Mytrigger), typeof(SphereCollider));
            trig.GetComponent<SphereCollider>().isTrigger = true;
        }
        // The hand's reach (Trigger, held at arm's length ahead) touches what lies around it, short of
        // the player's own hand.
        p.transform.Find("Trigger").GetComponent<SphereCollider>().radius = 1.5f;
        // The body others hit: a player's collider on layer 3 with its outline and skin.
        GameObject capsule = make("Capsule", p, typeof(SphereCollider), typeof(Outlinable), typeof(SkinnedMeshRenderer));
        capsule.layer = 3;
        capsule.GetComponent<SphereCollider>().center = new Vector3(0, 1, 0);
        make("JetFlame", capsule).SetActive(false);
        GameObject spine = make("mixamorig:Spine1", make("thebody", p));
        make("mixamorig:RightHand", spine);
        make("mixamorig:LeftHand", spine);
        make("HeadAim", spine);
    }

    /// <summary>
    /// A map as SceneManager loads it: it replaces the map before, and has the StartPoint World finds.
    /// </summary>
    static void load_map(string name)
    {
        GameObject old = GameObject.FindGameObjectWithTag("Map");
        if (old)
            UnityEngine.Object.Destroy(old);
        GameObject map = make(name, null);
        map.tag = "Map";
        make("StartPoint", map);
        // What players work in a map, near the start point (a player starts there facing +z): in a row 4.5 ahead
        // a door, a gold chest, a switch moving a gate, and a code pad (code 2: its second button alone, the
        // nearer one) whose Doballs drops a ball 3 above it, into the BallTrigger.
        at(touch(make("GoldChest", map, typeof(Chest), typeof(Animator), typeof(Outlinable)), 1, 1), 0, 4.5f).GetComponent<Chest>().isgold = true;
        at(touch(make("Door", map, typeof(Door), typeof(Animator)), 1, 1), -3.5f, 4.5f);
        GameObject gate = at(make("Gate", map, typeof(Mover)), 3.5f, 8);
        gate.GetComponent<Mover>().relmove = new Vector3(0, 3, 0);
        at(touch(make("Switch", map, typeof(Switch), typeof(Animator)), 1, 1), 3.5f, 4.5f).GetComponent<Switch>().gomover = gate;
        // Turned so that its buttons' row points at the player: x = 7.
        CodePad pad = at(make("CodePad", map, typeof(CodePad)), 7.75f, 5.75f).GetComponent<CodePad>();
        pad.transform.SetPositionAndRotation(pad.transform.position + Vector3.up, Quaternion.Euler(0, 90, 0));
        pad.code = 2;
        pad.doitobject = at(make("Balls", map, typeof(Doballs)), 7, 9);
        for (int i = 0; i < 2; i++)
        {
            GameObject b = touch(make("Button", pad.gameObject, typeof(PushButton)), 0.5f, 0);
            b.transform.localPosition = new Vector3(0.5f + 0.75f * i, 0, -0.75f);
            b.GetComponent<PushButton>().doitobject = pad.gameObject;
            make("Top", b);
        }
        // The stand-in's ball stays where it is dropped: the trigger reaches up to it.
        trigger_at(make("BallTrigger", map, typeof(BallTrigger)), 3, 7, 9);
        // Floor pads behind: a bounce pad, and a teleport that sets a player down in front of the start button.
        trigger_at(make("BouncePad", map, typeof(TrigBounce)), 1, 7, 0);
        trigger_at(make("Teleport", map, typeof(Trigger)), 1, 7, -4).GetComponent<Trigger>().JumpTo = at(make("JumpTo", map), 10.5f, 3);
        GameObject start = touch(at(make("StartButton", map, typeof(PushButton), typeof(doit_startgame)), 10.5f, 4.5f), 0.5f, 0);
        start.transform.position += Vector3.up;
        start.GetComponent<PushButton>().doitobject = start;
        make("Top", start);
        // Far off: a tower whose detail hides (its lod0 shows) with no player within 30, and trees hidden far from me.
        GameObject tower = at(make("Tower", map, typeof(Lodmod)), 0, 40);
        tower.GetComponent<Lodmod>().disable = 30;
        make("lod0", tower).SetActive(false);
        make("Detail", tower);
        GameObject trees = at(make("Trees", map, typeof(Hidefar)), -40, 0);
        trees.GetComponent<Hidefar>().diameter = 20;
        make("Tree", trees);
    }

    /// <summary>
    /// What a player swings at: a collider at that height on layer 8, which the player's ray
    /// (FirstPersonController.touchmask) meets, outlined when aimed at.
    /// </summary>
    static GameObject touch(GameObject g, float radius, float height)
    {
        g.layer = 8;
        if (!g.GetComponent<Outlinable>())
            g.AddComponent<Outlinable>();
        SphereCollider c = g.AddComponent<SphereCollider>();
        c.radius = radius;
        c.center = new Vector3(0, height, 0);
        return g;
    }

    /// <summary>
    /// A trigger sphere on the ground, e.g. a floor pad that a player's body (its CharacterController, at its
    /// feet) enters.
    /// </summary>
    static GameObject trigger_at(GameObject g, float radius, float x, float z)
    {
        SphereCollider c = g.AddComponent<SphereCollider>();
        c.isTrigger = true;
        c.radius = radius;
        return at(g, x, z);
    }

    static GameObject at(GameObject g, float x, float z)
    {
        g.transform.position = new Vector3(x, 0, z);
        return g;
    }
}
