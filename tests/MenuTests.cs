using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using gamelink;
using UnityEngine;
using VisualDesignCafe.Rendering.Nature;
using Xunit;
using static GameFixture;
using Conn = ServerTests.Conn;

/// <summary>
/// Issue 12: the menus, and the ways into a game they open (friends, local, a server of our own, chat).
/// </summary>
public class MenuTests
{
    // A fresh start with that name typed in, its client built for a server on port, and the menu's servers
    // started there (the default port).
    static Uistuff Named(string name, int port)
    {
        Fresh();
        Network.DEFAULT_PORT = TcpServer.DEFAULT_PORT = port;
        typeof(Network).GetField("Port", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, port);
        Uistuff ui = Object.FindObjectOfType<Uistuff>();
        ui.tinput.text = name;
        return ui;
    }

    // The server panel, pointed at loopback: connect.
    static void Connect(Uistuff ui)
    {
        ui.ui_server_menu();
        ui.server_ip.text = "127.0.0.1";
        ui.ui_server_connect();
    }

    // What the server relayed to c since its last line.
    static List<string> Lines(Conn c)
    {
        List<string> got = new List<string>();
        for (string l = c.Say("echo"); l != "echo back"; l = c.Read())
            got.Add(l);
        return got;
    }

    [Fact]
    public void PlayWithoutANameIsRefusedAndJoinsNothing()
    {
        int port = ServerTests.Start(out _);
        foreach (string name in new[] { "YourName", "" })
        {
            Uistuff ui = Named(name, port);
            string shown = Printed(() =>
            {
                Connect(ui);
                Frames(30);
            });
            Assert.Contains("Big message: Player Name/Alias REQUIRED", shown);
            Assert.True(ui.namepanel.activeSelf);
        }
        // The server has no client but this one.
        using (Conn c = new Conn(port))
            Assert.StartsWith("ok total 1 ", c.Say("ping"));
    }

    [Fact]
    public void OptionsAndTheNextCharacterAreAppliedAndKeptForTheNextRun()
    {
        Fresh();
        Uistuff ui = Object.FindObjectOfType<Uistuff>();
        ui.tinput.text = "alice";
        NatureRendererCameraSettings ncs = ui.maincamera.GetComponent<NatureRendererCameraSettings>();
        // The next skin's own mesh, to tell which skin the player wears.
        Mesh b = new Mesh();
        ((GameObject)Resources.Load("Prefabs/Player_b")).GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh = b;
        ui.ui_options();
        ui.tdropdown.value = 3; // "Medium", after "Auto Tune"
        ui.slider.value = 0.25f;
        ui.ui_volume();
        ui.ui_options_back();
        ui.ui_view();
        ui.ui_nextchar();
        Assert.Equal((true, 40f, false), (ncs.Render, ncs.RenderDistance, ncs.RenderShadows));
        Assert.Equal(0.25f, AudioListener.volume);
        Assert.False(World.camera_isfp());
        Assert.Same(b, World.get_me().go.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh);

        ui.ui_autohit_toggle();
        Assert.True(World.auto_pickup_hit());
        ui.ui_joystick_toggle();
        Assert.True(World.islook);
        ui.ui_joystick_toggle();
        Assert.False(World.islook || ui.joystick_look.activeSelf || ui.joystick_attack.activeSelf);
        GameObject touch = ui.joystick_look.transform.parent.gameObject;
        ui.ui_touch();
        ui.ui_play();
        Assert.True(touch.activeSelf && World.is_touch());
        ui.ui_touch();
        ui.ui_play();
        Assert.False(touch.activeSelf || World.is_touch());

        // The next run of the client.
        AudioListener.volume = 1;
        Fresh(true);
        ui = Object.FindObjectOfType<Uistuff>();
        ncs = ui.maincamera.GetComponent<NatureRendererCameraSettings>();
        Assert.Equal((3, 40f, false), (ui.tdropdown.value, ncs.RenderDistance, ncs.RenderShadows));
        Assert.Equal((0.25f, 0.25f), (ui.slider.value, AudioListener.volume));
        Assert.False(World.camera_isfp());
        // Its skin was put on in Start, from the prefab named here.
        Assert.Equal("Player_b", World.get_me().prefab);
    }

    [Fact]
    public void PlayWithFriendsJoinsTheTeamsLobbyWhereAnotherWithTheIdMeetsUs()
    {
        int port = ServerTests.Start(out _);
        Uistuff ui = Named("alice", port);
        ui.ui_play_friends();
        Assert.True(ui.teampanel.activeSelf);
        ui.teamid.text = "42";
        ui.ui_play_friends_join();
        Connect(ui);
        Assert.True(Until(() => World.get_pid() > 0));
        // The lobby the server answered (lobby_get would give the team id anyway).
        Assert.Equal(42, typeof(Network).GetField("lid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(World.net));

        using (Conn bob = new Conn(port))
        {
            Assert.Equal("ok lobby: joined something", bob.Say("lobby 42"));
            int pid = int.Parse(bob.Say("player bob").Substring(4));
            Assert.Equal("lid 42", bob.Read());
            bob.Send("sendnew " + Human("bob", pid, "u9", Vector3.zero).ToJson());
            Assert.True(Until(() => World.playerlist.Any(p => p.uid == "u9")));
            // We answer the newcomer with our own sendnew.
            List<string> got = new List<string>();
            Assert.True(Until(() =>
            {
                got.AddRange(Lines(bob));
                return got.Any(l => l.StartsWith("sendnew ") && l.Contains(World.get_me().uid));
            }));
            World.net_close("test");
        }
    }

    [Fact]
    public void PlayLocalRunsTheServerInTheClientWithNoPortAndTheMasterAddsRobots()
    {
        int port = FreePort();
        Uistuff ui = Named("alice", port);
        ui.ui_play_local();
        Assert.True(Until(() => World.get_pid() == 1));
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
        // The lobby's 60 ticks, a tick a second: robots fill the game up to 4 just before the countdown.
        for (int i = 0; i < 80 && World.playerlist.Count < 4; i++)
            Frames(4, 0.25f);
        Assert.True(World.is_master());
        Assert.Equal(3, World.playerlist.Count(p => p.isrobot));
    }

    [Fact]
    public void StartServerRunsAServerAnotherClientJoinsAndASecondPressSaysItRuns()
    {
        int port = FreePort();
        Uistuff ui = Named("alice", port);
        Assert.Matches("Big message: Server Started \\S+ " + port + "\n", Printed(() =>
        {
            ui.ui_server();
            Frames(2);
        }));
        // Its address shown may not be loopback: the server panel points us there.
        Connect(ui);
        Assert.True(Until(() => World.get_pid() == 1));
        using (Conn bob = new Conn(port))
        {
            Assert.Equal("pid 2", bob.Say("player bob"));
            Assert.Equal("lid 1", bob.Read());
            Assert.StartsWith("ok total 2 lobby 2 ", bob.Say("ping"));
        }
        Assert.EndsWith("Server already running\n", Printed(() => ui.ui_server()));
        World.net_close("test");
    }

    [Fact]
    public void SayReachesTheMessageBlockOfTheOtherClient()
    {
        int port = ServerTests.Start(out _);
        string said;
        using (Conn bob = new Conn(port))
        {
            Assert.Equal("pid 1", bob.Say("player bob"));
            Uistuff ui = Named("alice", port);
            Connect(ui);
            Assert.True(Until(() => World.get_pid() == 2));
            ui.ui_say("hello all");
            List<string> got = new List<string>();
            Assert.True(Until(() =>
            {
                got.AddRange(Lines(bob));
                return got.Any(l => l.StartsWith("sendmsg "));
            }));
            said = got.Single(l => l.StartsWith("sendmsg "));
            World.net_close("test");
        }
        // bob's client, and the line as his socket has it.
        Fresh();
        Recv(said);
        Assert.EndsWith("alice: hello all", NetworkTests.text("Messages"));
    }
}
