/*
 * Defines JSON message structs that are exchanged through Unity's JsonUtility. NewPlayer describes
 * a player joining or leaving, with spawn position, state and statistics. Keepalive carries a
 * counter, Addmmr carries a rating update, and Nhit describes a hit with its amount, direction and
 * point. Each struct offers a static FromJson and an instance ToJson, and none catches parse
 * errors, so a bad string throws to the caller.
 */
using UnityEngine;

public struct NewPlayer {
    public string uid;
    public string username;
    public int pid;
    public string thing;  // "me.XX" - still accepts old "me.count" ver.100
    public string prefab; // prefab name - same
    public Vector3 pos;
    public bool isghost;
    public bool isonground;
    public float health;
    public float winrate;
    public float hitrate;
    /// <summary>
    /// Matchmaking rating.
    /// </summary>
    public int mmr;      // 2000 is a novice
    public bool isrobot; // is this a bot
    public int nkilled;  // number of robots killed

    /// <summary>
    /// Public fields missing from the JSON keep their default values, for example 0 for mmr or
    /// false for isrobot.
    /// </summary>
    public static NewPlayer FromJson(string jsonString) {
        return JsonUtility.FromJson<NewPlayer>(jsonString);
    }

    public string ToJson() {
        return JsonUtility.ToJson(this);
    }

    public NewPlayer(string username, string thing, string prefab, int pid, string uid,
        Vector3 pos, bool isghost, bool isonground,float health, int mmr, bool isrobot,
        float winrate, int nkilled,float hitrate) {
        // The constructor logs the username and hitrate each time it runs, then copies every
        // argument into its field.
        World.Log("NewPlayer {0} hitrate={1}", username, hitrate);
        this.hitrate = hitrate;
        this.username = username;
        this.thing = thing;
        this.prefab = prefab;
        this.isonground = isonground;
        this.pid = pid;
        this.uid = uid;
        this.pos = pos;
        this.isghost = isghost;
        this.health = health;
        this.mmr = mmr;
        this.isrobot = isrobot;
        this.winrate = winrate;
        this.nkilled = nkilled;
    }
}

/// <summary>
/// Carries a count with the sender's pid and uid.
/// </summary>
public struct Keepalive {
    public string uid;
    public int pid;
    public int count;
    // subject data
    public static Keepalive FromJson(string jsonString) {
        return JsonUtility.FromJson<Keepalive>(jsonString);
    }
    public string ToJson() {
        return JsonUtility.ToJson(this);
    }
    public Keepalive(int count, int pid, string uid) {
        this.pid = pid;
        this.uid = uid;
        this.count = count;
    }
}
/// <summary>
/// Holds a pid, an mmr value and a count named nalive, passed through unchanged.
/// </summary>
public struct Addmmr {
    public int hispid;
    public int mmr;
    public int nalive;
    public static Addmmr FromJson(string jsonString) {
        return JsonUtility.FromJson<Addmmr>(jsonString);
    }
    public string ToJson() {
        return JsonUtility.ToJson(this);
    }
    public Addmmr(int hispid, int mmr, int nalive) {
        this.hispid = hispid;
        this.mmr = mmr;
        this.nalive = nalive;
    }
}

public struct Nhit {
    public int mypid;
    public int mymmr;
    public string uid;
    public float amount;
    public Vector3 hitdir;
    public Vector3 hitpnt;
    public static Nhit FromJson(string jsonString) {
        return JsonUtility.FromJson<Nhit>(jsonString);
    }

    public string ToJson() {
        return JsonUtility.ToJson(this);
    }
    /// <summary>
    /// The dir argument is stored in the hitdir field; the other arguments keep their names.
    /// </summary>
    public Nhit(float amount, Vector3 dir, Vector3 hitpnt,
         string uid, int mypid, int mymmr) {
        this.amount = amount;
        this.hitdir = dir;
        this.hitpnt = hitpnt;
        this.uid = uid;
        this.mypid = mypid;
        this.mymmr = mymmr;
    }
}
