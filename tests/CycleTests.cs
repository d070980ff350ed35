using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static GameFixture;

/// <summary>
/// The game cycle (issue 6): Mode driven by World's Update, the test playing the server in local mode.
/// </summary>
public class CycleTests
{
    // What the client queued for the server, line by line, since its Join.
    List<string> sent = new List<string>();

    /// <summary>
    /// A fresh start with a fresh log, the player named in the name panel and in play, the link open with the
    /// test as the server, the pid given.
    /// </summary>
    Uistuff Join(string name, int pid)
    {
        File.Delete(World.getlogfile());
        Fresh();
        Uistuff ui = UnityEngine.Object.FindObjectOfType<Uistuff>();
        ui.tinput.text = name;
        World.set_islocal(true);
        ui.ui_play();
        Recv("pid " + pid);
        sent.Clear();
        return ui;
    }

    /// <summary>
    /// Seconds of frames (a master tick each; or quarters, with frames 1) until done() holds, at most max.
    /// </summary>
    void Seconds(int max, Func<bool> done, int frames = 4)
    {
        for (int i = 0; i < max && !done(); i++)
        {
            Frames(frames, 0.25f);
            sent.AddRange(Sent().Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }
    }

    List<string> Modes() => sent.Where(l => l.StartsWith("sendmode ")).ToList();

    static string Mode_line(Mode.GameMode m, int counter, int pid) => "sendmode " + new SendMode(m, counter, pid, m.ToString()).ToJson();

    static Mode.GameMode mode_of(string line) => SendMode.FromJson(line.Substring(9)).mode;

    static string Joins(string name, int pid, float x) => "sendnew " + Human(name, pid, name, new Vector3(x, 0, 40)).ToJson();

    static string Log() => File.ReadAllText(World.getlogfile());

    [Fact]
    public void MasterDrivesTheCycleAStartFromAClientShortensTheLobbyAndTheClientFollows()
    {
        Uistuff ui = Join("alice", 5);
        Seconds(20, () => Modes().Any());
        Assert.True(World.is_master());
        // bob (pid 3, not master) asks to start: the lobby of 60 ticks goes down to 6.
        string start = Mode_line(Mode.GameMode.Start, 6, 3);
        Recv(start);
        Seconds(600, () => Mode.gamemode() == Mode.GameMode.Continue);
        List<string> modes = Modes();
        int end = modes.FindIndex(l => l.EndsWith("\"counter\":0,\"msg\":\"End\"}"));
        Assert.True(end > 0);
        // After it only a Start may come: the next game, asked for when a robot pressed the start button in Play.
        Assert.All(modes.Skip(end + 1), l => Assert.Equal(Mode.GameMode.Start, mode_of(l)));
        modes = modes.Take(end + 1).ToList();
        Assert.All(modes, l => Assert.Equal(5, SendMode.FromJson(l.Substring(9)).pid));
        Assert.Equal(new[] { Mode.GameMode.Lobby, Mode.GameMode.Countdown, Mode.GameMode.Play, Mode.GameMode.End },
            modes.Select(mode_of).Distinct());
        Assert.InRange(modes.Count(l => mode_of(l) == Mode.GameMode.Lobby), 7, 9);
        Assert.True(ui.continuepanel.activeSelf);

        // bob follows the master's lines, one a second, and his Start press is the line the master took.
        ui = Join("bob", 3);
        for (int i = 0; i < modes.Count; i++)
        {
            Recv(modes[i]);
            Assert.Equal(i == modes.Count - 1 ? Mode.GameMode.Continue : mode_of(modes[i]), Mode.gamemode());
            if (i == 1)
                ui.ui_level2();
            Seconds(1, () => false);
            if (i == 1)
                Assert.Contains(start, sent);
        }
        Assert.False(World.is_master());
        Assert.Equal("Map1", SceneManager.GetActiveScene().name);
        Assert.True(ui.continuepanel.activeSelf);
    }

    [Fact]
    public void TheMapWithMostVotesIsSentAndLoaded()
    {
        Uistuff ui = Join("alice", 5);
        Seconds(30, () => Modes().Any(l => l.Contains("\"counter\":55")));
        Assert.True(ui.votepanel.activeSelf);
        // Two others vote for map 3, I vote for map 2.
        Recv("sendvote " + new Vote(0, 0, 1).ToJson(), "sendvote " + new Vote(0, 0, 1).ToJson());
        ui.ui_map2();
        Seconds(100, () => Mode.gamemode() == Mode.GameMode.Countdown);
        Seconds(2, () => false);
        Assert.Contains("sendmap 2", sent);
        Assert.Equal("Map3", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AtCountdownSevenEachClientPutsItsOwnPlayerOnThePedestalOfItsRank()
    {
        // bob (pid 3) follows the master alice (pid 5), who stands far off: his rank by pid is 0.
        Join("bob", 3);
        Recv(Joins("alice", 5, 0));
        for (int counter = 9; counter >= 7; counter--)
        {
            Recv(Mode_line(Mode.GameMode.Countdown, counter, 5));
            Seconds(1, () => false);
        }
        // The controller walks him there in ten steps.
        Seconds(2, () => false);
        Assert.False(World.is_master());
        Assert.Contains("pedestal: bob pid 3 on pedestal 0", Log());
        Vector3 at = World.get_me().get_pos();
        Assert.Equal((5f, 0f), (Mathf.Round(at.x), Mathf.Round(at.z)));
    }

    [Fact]
    public void TagEndsWhenTheRobberDiesOrEveryoneElseIsDownAndWinOrLossIsRecorded()
    {
        foreach (bool robdies in new[] { true, false })
        {
            Join("alice", 5);
            Recv(Joins("bob", 3, 3));
            string shown = Printed(() =>
            {
                Seconds(200, () => Mode.gamemode() == Mode.GameMode.Play);
                Seconds(3, () => false);
            });
            Aplayer rob = World.playerlist.Single(p => p.isrob);
            Assert.Contains(sent, l => l.StartsWith("sendmisc ") && l.Contains("\"tag\"") && l.Contains(rob.uid));
            Assert.Contains("Big message: Everyone Kill " + rob.username, shown);
            // Right after a master tick: the downed get up (the robber at once) before the next one.
            int n = Modes().Count;
            Seconds(8, () => Modes().Count > n, 1);
            foreach (Aplayer p in World.playerlist.Where(p => p.isrob == robdies).ToList())
                Recv("sendhit " + new Nhit(1, Vector3.forward, Vector3.zero, p.uid, 3, 2000).ToJson());
            Seconds(3, () => Mode.gamemode() == Mode.GameMode.End);
            Assert.Equal(Mode.GameMode.End, Mode.gamemode());
            string end = robdies ? "Everyone killed " + rob.username : rob.username + " killed everyone";
            Assert.Contains(Modes(), l => l.Contains("\"msg\":\"" + end + "\""));
            bool won = (rob == World.get_me()) != robdies;
            Assert.Equal(1, PlayerPrefs.GetInt("played", 0));
            Assert.Equal(won ? 1 : 0, PlayerPrefs.GetInt("wins", 0));
        }
    }

    [Fact]
    public void TheMasterAddsARobotThatSeeksChestsAndPlayersAndHealsTheInjured()
    {
        // Two more humans, far off: the master fills the game up to 4 with one robot. I am hurt and the robot
        // gets a medkit. A robber heals no one, and a robot that walks into me (nothing here keeps bodies
        // apart) swings from inside me and misses: then another game.
        Aplayer robot = null;
        for (int i = 0; i < 8 && (robot == null || !World.get_me().friends_isfriend(robot.pid)); i++)
        {
            Join("alice", 5);
            Recv(Joins("bob", 3, 40), Joins("carol", 4, -40));
            Seconds(200, () => Mode.gamemode() == Mode.GameMode.Play);
            robot = World.playerlist.Single(p => p.isrobot);
            if (robot.isrob)
                continue;
            Recv("sendhit " + new Nhit(0.5f, Vector3.forward, Vector3.zero, World.get_me().uid, 3, 2000).ToJson(),
                "senddrop " + NewDrop.simpledrop("Medkit", "3.1", robot.get_pos(), 3, Quaternion.identity, Vector3.zero).ToJson(),
                "sendpick " + JsonUtility.ToJson(new DoPickup { uid = "3.1", thing = "Medkit", upid = robot.pid }));
            Seconds(30, () => World.get_me().friends_isfriend(robot.pid));
        }
        Assert.True(World.get_me().friends_isfriend(robot.pid));
        // Said when it first saw someone hurt (the robot may have hurt me in the countdown).
        Assert.Contains(robot.username + ": I see an injured person", Log());
        Assert.Contains(sent, l => l.StartsWith("sendnew ") && l.Contains("\"isrobot\":true") && l.Contains(robot.uid));
        Seconds(240, () => false);
        string log = Log();
        Assert.Contains("robot: robot_mode Chest", log);
        Assert.Contains("robot: robot_mode Seek", log);
    }

    [Fact]
    public void ContinueWaitsForThePressThenJoinsANewGameAndEndMayShowAnAdvert()
    {
        Uistuff ui = Join("bob", 3);
        Recv(Mode_line(Mode.GameMode.End, 1, 5), Mode_line(Mode.GameMode.End, 0, 5));
        Assert.Equal(Mode.GameMode.Continue, Mode.gamemode());
        // The next lobby is not joined while the prompt waits.
        Recv(Mode_line(Mode.GameMode.Lobby, 60, 5));
        Seconds(30, () => false);
        Assert.Equal(Mode.GameMode.Continue, Mode.gamemode());
        Assert.True(ui.continuepanel.activeSelf);
        ui.ui_continue();
        Seconds(1, () => false);
        Assert.False(ui.continuepanel.activeSelf);
        Assert.Equal(Mode.GameMode.Lobby, Mode.gamemode());
        Assert.Contains("player bob", sent);

        // One game in four draws an advert; the ad stand-in shows it and the next is loaded.
        int loads() => Log().Split("Loading Ad:").Length - 1;
        int before = loads();
        for (int i = 0; i < 60 && loads() == before; i++)
        {
            ui.ui_continue();
            Seconds(1, () => false);
            Recv(Mode_line(Mode.GameMode.End, 0, 5));
        }
        Assert.Equal(before + 1, loads());
    }
}
