/*
 * Holds one player's control state and converts it to and from JSON with Unity's JsonUtility. It
 * can be copied, and it can be compared with a previous state so that callers can tell whether
 * movement or a button changed. Mymask packs eight of the button flags into bits of one integer,
 * together with the player's pid and uid, for a shorter message. apply writes those bits back onto
 * a Myinput.
 */
using System;
using UnityEngine;

public class Myinput {
    // communicate back to host / server
    public bool run;
    public bool jump;
    public Vector3 look; // where we are looking
    public Vector2 move; // forward/sideways speed
    public bool ana;     // true if in menu
    public bool attack;
    public bool pickup;
    public bool drop;
    public bool rot;
    public bool block;
    public bool isjet;
    public bool back; // for debug
    public int pid;
    public string uid;
	public char pressed;

    /// <summary>
    /// A malformed string is logged and crash-logged, and null is returned, so callers must check
    /// for null.
    /// </summary>
    public static Myinput FromJson(string jsonString) {
        try {
            return JsonUtility.FromJson<Myinput>(jsonString);
        }
        catch (Exception e) {
            World.Log("Failed to convert to myinput object [{0}] {1} {2}",
                jsonString, e.Message, e.StackTrace);
            World.crash_log("myinput", e.Message, e.StackTrace);
            return null;
        }
    }

    /// <summary>
    /// A player is identified by the pair of pid and uid; both must match.
    /// </summary>
    public bool matches(NewPlayer n) {
        return (pid == n.pid && uid == n.uid);
    }

    public Myinput() {
        look = Vector3.forward;
        move = Vector3.zero;
    }

    /// <summary>
    /// pressed is not copied, and it keeps its default.
    /// </summary>
    public Myinput(Myinput g) {
        look = g.look;
        move = g.move;
        ana = g.ana; // true if in menu
        attack = g.attack;
        isjet = g.isjet;
        jump = g.jump;
        drop = g.drop;
        pickup = g.pickup;
        block = g.block;
        rot = g.rot;
        run = g.run;
        pid = g.pid;
        uid = g.uid;
        back = g.back;
    }

    // construct from a Myinput structure sent by the physics thread
    public Myinput(Vector3 look, Myinput m, int pid, string uid) {
        jump = m.jump;
        ana = m.ana;
        attack = m.attack;
        isjet = m.isjet;
        pickup = m.pickup;
        drop = m.drop;
        block = m.block;
        rot = m.rot;
        run = m.run;
        move = m.move;
        back = m.back;
        this.look = look;
        this.pid = pid;
        this.uid = uid;
    }

    /// <summary>
    /// A null previous state counts as moving. Otherwise the move vectors must differ by more than
    /// 0.1; for example (1,0) against (0.95,0) differs by 0.05 and returns false.
    /// </summary>
    public bool moving (Myinput g) {
        if (g == null) return true;
        if ((g.move - move).magnitude > .1f) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares only run, jump, attack, isjet, pickup, drop, block and rot. Changes in ana, back,
    /// look, move or pressed are not reported here.
    /// </summary>
    public bool changed(Myinput g) {
        if (g == null) return true;
        if (g.run != run) return true;
        if (g.jump != jump) return true;
        if (g.attack != attack) return true;
        if (g.isjet != isjet) return true;
        if (g.pickup != pickup) return true;
        if (g.drop != drop) return true;
        if (g.block != block) return true;
        if (g.rot != rot) return true;
        return false;
    }
}

public struct Mymask {
    public int mask;
    public int pid;
    public string uid;
    /// <summary>
    /// Bits 1 to 128 hold attack, drop, jump, pickup, block, rot, ana and isjet in that order. For
    /// example, attack and jump set gives a mask of 5. run is not packed.
    /// </summary>
    public Mymask(Myinput m) {
        pid = m.pid;
        uid = m.uid;
        mask = 0;
        if (m.attack) mask |= 1;
        if (m.drop) mask |= 2;
        if (m.jump) mask |= 4;
        if (m.pickup) mask |= 8;
        if (m.block) mask |= 16;
        if (m.rot) mask |= 32;
        if (m.ana) mask |= 64;
        if (m.isjet) mask |= 128;
    }

    public bool matches(NewPlayer n) {
        return (pid == n.pid && uid == n.uid);
    }

    public void apply (Myinput m) {
        m.isjet = m.block = m.ana = m.drop = m.jump = m.rot = m.pickup = false;
        // Bit values match the packing in the constructor, so applying mask 5 sets attack and
        // jump. run, move and look on m are left unchanged.
        if ((mask & 1) > 0) m.attack = true;
        if ((mask & 2) > 0) m.drop = true;
        if ((mask & 4) > 0) m.jump = true;
        if ((mask & 8) > 0) m.pickup = true;
        if ((mask & 16) > 0) m.block = true;
        if ((mask & 32) > 0) m.rot = true;
        if ((mask & 64) > 0) m.ana = true;
        if ((mask & 128) > 0) m.isjet = true;
    }

    /// <summary>
    /// Unlike Myinput.FromJson there is no catch here, so a parse failure propagates to the caller.
    /// </summary>
    public static Mymask FromJson(string jsonString) {
        return JsonUtility.FromJson<Mymask>(jsonString);
    }

    public string ToJson() {
        return JsonUtility.ToJson(this);
    }
}
