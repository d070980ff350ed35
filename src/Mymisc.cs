/*
 * Carries a player id and two free strings, thing and p1, as a JSON message through Unity's
 * JsonUtility, with no error handling.
 */
using UnityEngine;

public struct Mymisc {
    public string thing;
    public string p1;
    public int pid;
    // subject data
    public Mymisc(int pid,string thing, string p1) {
        this.pid = pid;
        this.thing = thing;
        this.p1 = p1;
    }

    public static Mymisc FromJson(string jsonString) {
        return JsonUtility.FromJson<Mymisc>(jsonString);
    }

    public string ToJson() {
        return JsonUtility.ToJson(this);
    }
}
