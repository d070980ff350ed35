/*
 * Exercises items, slots, hits, chests, doors and pads by driving the client in-process through
 * GameFixture. Each test begins with Start, which gives a fresh client pid 1. Lobby, Bob, Drop and
 * Carry then stage the scene by feeding server lines with Recv and advancing Frames. Swing calls
 * the controller's pickup path directly with a chosen transform, so no ray has to be aimed. Sent()
 * empties the client's outgoing queue, so the helpers call it once their setup is done, and a
 * later count then sees only what the test itself caused.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;
using static GameFixture;

/// <summary>
/// Items, inventory, hits and the world's objects (issue 5), played by me (pid 1); pid 2 ("bob") is the other
/// client, whose lines arrive through the server's feed.
/// </summary>
public class ItemTests
{
    static Aplayer Me => World.get_me();

    static void Start()
    {
        Fresh();
        // Makes me pid 1; the fixture's tests that follow treat pid 2 as bob.
        Recv("pid 1");
        Frames(1); // my controller's Start: the keys reach it from now on
        // Empties the queue so that counts in the test see only lines sent after setup.
        Sent();
    }

    // The lobby, as the server relays the master's (bob's) mode: its map holds the objects players work.
    static void Lobby()
    {
        // Mode Lobby, counter 40, from pid 2, so bob is master and this client is not.
        Recv("sendmode " + new SendMode(Mode.GameMode.Lobby, 40, 2, "Lobby").ToJson());
        Frames(2);
        Sent();
    }

    static Aplayer Bob()
    {
        // bob arrives at (10, 0, 0) with uid bob1, ten units from the origin where the drops land.
        Recv("sendnew " + Human("bob", 2, "bob1", new Vector3(10, 0, 0)).ToJson());
        Frames(1);
        Sent();
        return World.playerlist.Single(p => p.pid == 2);
    }

    static string Drop(string thing, string uid, Vector3 pos, bool thrown = false)
    {
        // Every drop is announced as if pid 2 made it; thrown marks it as thrown rather than laid
        // down.
        return "senddrop " + new NewDrop(thing, uid, pos, 2, Quaternion.identity, Vector3.zero, thrown).ToJson();
    }

    // My swing (or pickup) at t, as my controller makes it once its ray met t.
    static void Swing(Transform t, bool ispickup)
    {
        // Passes t's own position as the hit point, so the result depends only on which transform
        // is given.
        Me.go.GetComponent<FirstPersonController>().do_pickup(t, t.position, ispickup);
    }

    static void Carry(params string[] things)
    {
        foreach (string thing in things)
        {
            // A random uid keeps repeated calls from reusing a name; a clash among a million
            // values stays possible.
            string uid = "u" + Random.Range(0, 1000000);
            Recv(Drop(thing, uid, new Vector3(0, 1, 3)));
            // Picks the item up at once, so each thing goes straight from the floor to my
            // inventory.
            Swing(World.find_float(uid).go.transform, true);
        }
        Frames(1);
    }

    /// <summary>
    /// Multiline lets ^ match at each line start, so only lines beginning with the command and a
    /// space count, not a mention inside JSON.
    /// </summary>
    static int Count(string sent, string cmd) => Regex.Matches(sent, "^" + cmd + " ", RegexOptions.Multiline).Count;

    /// <summary>
    /// Single throws unless exactly one line has the command, so a missing or doubled line fails
    /// the test here.
    /// </summary>
    static string Line(string sent, string cmd) => sent.Split('\n').Single(l => l.StartsWith(cmd + " "));

    /// <summary>
    /// One entry per bar slot: the slot's name, a colon and the text of its one child text named
    /// txt, for example "0:2" for slot 0 showing 2.
    /// </summary>
    static string[] Bar() => GameObject.Find("CanvasTarget").transform.Cast<Transform>()
        .Select(s => s.name + ":" + s.GetComponentsInChildren<TMP_Text>().Single(x => x.name == "txt").text).ToArray();

    [Fact]
    public void PickupGoesToTheBarStacked()
    {
        Start();
        Recv(Drop("Sword_copper", "a", new Vector3(0, 1, 3)), Drop("Sword_copper", "b", new Vector3(1, 1, 3)), Drop("Shield_wood", "c", new Vector3(2, 1, 3)));
        GameObject a = World.find_float("a").go;
        foreach (string uid in new[] { "c", "a", "b" })
            Swing(World.find_float(uid).go.transform, true);
        Frames(1);
        // Each of the three pickups sends its own sendpick, whatever slot it stacks into.
        Assert.Equal(3, Count(Sent(), "sendpick"));
        Assert.Null(World.find_float("a"));
        // A destroyed GameObject converts to false, so this checks that the floor copy of a is
        // gone, not just its list entry.
        Assert.False(a);
        Assert.Equal(3, Me.Carrying.Count);
        // Three items carried but only two slots, one showing a count of 2: the two copper swords
        // share a slot.
        Assert.Equal(new[] { "0:2", "1:" }, Bar());
    }

    [Fact]
    public void KeyActivatesSlot()
    {
        Start();
        Carry("Sword_copper", "Sword_steel", "Shield_diamond");
        Keyboard.current.Type('1');
        // Slot 1 holds the copper sword, whose hit size is 0.13.
        Assert.Equal(0.13f, Me.hitsize(), 3);
        Keyboard.current.Type('2');
        Assert.Equal(Oname.Sword_steel, Me.activated);
        Assert.Equal(0.21f, Me.hitsize(), 3);
        Assert.Contains("\"thing\":\"activate\",\"p1\":\"Sword_steel\"", Sent());
        Keyboard.current.Type('3');
        // Activating the shield leaves the steel sword's 0.21 in place rather than replacing it.
        Assert.Equal(0.6f, Me.shieldsize(), 3);
        Assert.Equal(0.21f, Me.hitsize(), 3);
        // The shield goes on beside the sword: dropping the last sword then takes it out of the hand.
        Keyboard.current.Type('@');
        Assert.Equal((0.05f, 0.6f), (Me.hitsize(), Me.shieldsize()));
    }

    [Fact]
    public void ShiftDigitOrDragDrops()
    {
        Start();
        Carry("Sword_copper", "Shield_wood");
        string sword = Me.Carrying[0].uid, shield = Me.Carrying[1].uid;
        // '!' is shift with 1: the copper sword in slot 0 is dropped and becomes a floating item
        // again.
        Keyboard.current.Type('!');
        Assert.Equal(1, Count(Sent(), "senddrop"));
        Assert.NotNull(World.find_float(sword));
        Assert.Equal(Oname.Shield_wood, Me.Carrying.Single().oname);
        Frames(1);
        ButtonDrag slot = GameObject.Find("CanvasTarget").GetComponentInChildren<ButtonDrag>();
        // Pressing and releasing 100 pixels apart is the drag that drops the remaining shield.
        slot.OnPointerDown(new PointerEventData(null) { position = new Vector2(10, 10) });
        slot.OnPointerUp(new PointerEventData(null) { position = new Vector2(110, 10) });
        Assert.Equal(1, Count(Sent(), "senddrop"));
        Assert.Empty(Me.Carrying);
        Assert.NotNull(World.find_float(shield));
    }

    [Fact]
    public void SwingHurtsShieldBlocksMedkitHealsZeroDowns()
    {
        Start();
        Aplayer bob = Bob();
        Carry("Sword_steel", "Medkit");
        Keyboard.current.Type('1');
        Swing(bob.go.transform.Find("Capsule"), false);
        Assert.Equal(1, Count(Sent(), "sendhit"));
        // A steel sword takes its hit size off: 1 - 0.21 = 0.79.
        Assert.Equal(0.79f, bob.get_health(), 3);
        // bob holds up his diamond shield: 60% of the swing is kept off
        Recv("sendmisc " + new Mymisc(2, "activate", "Shield_diamond").ToJson(), "sendin {\"mask\":16,\"pid\":2,\"uid\":\"bob1\"}");
        Frames(1);
        Assert.True(bob.blocking);
        Swing(bob.go.transform.Find("Capsule"), false);
        // With the shield up only 40% gets through: 0.79 - 0.21 × 0.4 = 0.706.
        Assert.Equal(0.706f, bob.get_health(), 3);
        Keyboard.current.Type('2');
        Swing(bob.go.transform.Find("Capsule"), false);
        // The medkit, now active, adds 0.13: 0.706 + 0.13 = 0.836.
        Assert.Equal(0.836f, bob.get_health(), 3);
        // the medkit is partly used now, so it stays with me
        Keyboard.current.Type('@');
        Assert.Equal(0, Count(Sent(), "senddrop"));
        Assert.Equal(2, Me.Carrying.Count);
        string[] carried = Me.Carrying.Select(c => c.uid).ToArray();
        Recv("sendhit " + new Nhit(1, Vector3.forward, Vector3.zero, Me.uid, 2, 2000).ToJson());
        Assert.Equal(0, Me.get_health());
        Assert.True(Me.isonground);
        // One senddrop for each of the two items still carried, the sword and the medkit.
        Assert.Equal(2, Count(Sent(), "senddrop"));
        Assert.Empty(Me.Carrying);
        Assert.All(carried, uid => Assert.NotNull(World.find_float(uid)));
    }

    [Fact]
    public void ChestDropsOnceOnTheMasterOnly()
    {
        Start();
        Lobby();
        GameObject gold = GameObject.Find("chest.0.4");
        Swing(gold.transform, true);
        // Line throws unless exactly one sendopen was queued.
        string open = Line(Sent(), "sendopen");
        Assert.Equal("sendopen {\"name\":\"chest.0.4\",\"isopen\":true}", open);
        Frames(60);
        // Not the master yet, so opening the chest drops nothing.
        Assert.Equal(0, Count(Sent(), "senddrop"));
        // the master, whose chests the countdown closed and filled, hears of it
        World.reset_chests();
        World.mode.set_master(1);
        Recv(open);
        Assert.True(gold.GetComponent<Chest>().isopen);
        Frames(60);
        // On the master the opened chest gives 5 drops.
        Assert.Equal(5, Count(Sent(), "senddrop"));
        Recv(open);
        Frames(60);
        // A second open of the same chest gives nothing, so the chest pays out once.
        Assert.Equal(0, Count(Sent(), "senddrop"));
        Recv(Drop("Chest", "box", new Vector3(30, 1, 30)));
        Frames(1);
        Swing(World.find_float("box").go.transform, true);
        Frames(60);
        // Picking up a floating chest item drops 3 items.
        Assert.Equal(3, Count(Sent(), "senddrop"));
    }

    [Fact]
    public void DoorSwitchAndButtonToggleEverywhere()
    {
        Start();
        Lobby();
        Transform gate = GameObject.Find("Gate").transform;
        // One name per kind of toggle: door, switch and button.
        foreach (string name in new[] { "door.-3.4", "switch.3.4", "button.28.4.21" })
        {
            Transform t = GameObject.Find(name).transform;
            Swing(t, true);
            Assert.Contains("sendopen {\"name\":\"" + name + "\",\"isopen\":true}", Sent());
            Frames(60);
            // the other client shuts it: the next toggle opens it again
            Recv("sendopen " + new DoOpen(name, false).ToJson());
            if (name.StartsWith("switch"))
            {
                // Right after the switch closes the gate is still up at 3, and it takes the next
                // 60 frames to come down to 0.
                Assert.Equal(3, gate.position.y, 3);
                Frames(60);
                Assert.Equal(0, gate.position.y, 3);
            }
            Swing(t, true);
            Assert.Contains("\"isopen\":true", Sent());
        }
        Assert.True(GameObject.Find("Top")); // the button shows it is on
    }

    [Fact]
    public void CodePadDropsABallThatPaysOnce()
    {
        Start();
        Lobby();
        Transform[] buttons = GameObject.Find("CodePad").transform.Cast<Transform>().ToArray();
        Swing(buttons[0], true);
        Swing(buttons[0], true);
        // Two presses of the first button are not enough to release the ball.
        Assert.DoesNotContain("\"thing\":\"Ball\"", Sent());
        Swing(buttons[1], true);
        Anitem ball = World.find_float(GameObject.Find("Ball(Clone)"));
        Assert.NotNull(ball);
        // it lands in the trigger: only the master takes it and drops the treasure
        Frames(2);
        // Not the master: the ball in the trigger is neither destroyed nor paid out.
        Assert.Equal(0, Count(Sent(), "senddestroy"));
        Assert.NotNull(World.find_float(ball.uid));
        World.mode.set_master(1);
        Swing(buttons[1], true);
        Swing(buttons[1], true);
        // Clears what the presses queued, so the count below covers only the two frames that
        // follow.
        Sent();
        Frames(2);
        string sent = Sent();
        // As master exactly one ball is destroyed and one treasure dropped, and one Ball is left
        // in the scene.
        Assert.Equal(1, Count(sent, "senddestroy"));
        Assert.Equal(1, Count(sent, "senddrop"));
        Assert.Equal(1, GameObject.FindObjectsOfType<Floating>().Count(f => f.name == "Ball(Clone)"));
    }

    [Fact]
    public void ThrownGrenadeHurts()
    {
        Start();
        Lobby();
        Aplayer bob = Bob();
        World.mode.set_master(1);
        Recv(Drop("Grenade", "g1", new Vector3(10, 1, 0)));
        Frames(2);
        // A grenade that was only laid down, even one unit above bob, does not hurt him.
        Assert.Equal(1, bob.get_health());
        Recv(Drop("Grenade", "g2", new Vector3(10, 1, 0), true));
        Frames(2);
        // The thrown one halves bob's health and is removed, while the laid-down g1 stays.
        Assert.Equal(0.5f, bob.get_health(), 3);
        Assert.Null(World.find_float("g2"));
        Assert.NotNull(World.find_float("g1"));
    }

    [Fact]
    public void TeleportSetsMeDownAtItsJumpTo()
    {
        Start();
        Lobby();
        Frames(250); // a player's teleports are 5 s apart, the first too
        Me.go.GetComponent<FirstPersonController>().setpos(GameObject.Find("Teleport").transform.position);
        Frames(2);
        // The teleport sets me at JumpTo's exact position.
        Assert.Equal(GameObject.Find("JumpTo").transform.position, Me.get_pos());
    }

    [Fact]
    public void BouncePadThrowsMeUp()
    {
        Start();
        Lobby();
        Me.go.GetComponent<FirstPersonController>().setpos(GameObject.Find("BouncePad").transform.position);
        // 25 frames of 0.02 s, half a second, are enough to carry me above 5.
        Frames(25);
        Assert.True(Me.get_pos().y > 5);
    }

    [Fact]
    public void StartButtonAsksTheMasterToStart()
    {
        Start();
        Lobby();
        Swing(GameObject.FindObjectOfType<doit_startgame>().transform, true);
        Frames(1);
        // The lobby's start button sends a Start with counter 6 from my pid 1.
        Assert.Contains("sendmode " + new SendMode(Mode.GameMode.Start, 6, 1, "Start").ToJson(), Sent());
    }
}
