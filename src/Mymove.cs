/*
 * Describes one player's position, look direction and 2D movement as a network message. It is
 * written as hand-built JSON with two-decimal numbers and read back with JsonUtility. changed
 * decides whether a fresh message is worth sending compared with this last one.
 */
using UnityEngine;

public struct Mymove {
    public Vector3 at;   // where we are now
    public Vector3 look;
    public Vector2 mv;   // how we are moving
    public int pid;
    public string uid;
    public Mymove(Vector3 at, Vector3 look, Vector2 move, int pid, string uid) {
        this.at = at;
        this.mv = move;
        this.look = look;
        this.pid = pid;
        this.uid = uid;
    }

    public bool matches(Aplayer n) {
        return (pid == n.pid && uid == n.uid);
    }

    public static Mymove FromJson(string jsonString) {
        try {
            return JsonUtility.FromJson<Mymove>(jsonString);
        }
        catch (System.Exception e) {
            World.Warn("mymove {0} [{1}]", e.Message, jsonString);
            World.crash_log("mymove2", e.Message, e.StackTrace);
            // On a parse failure the default value is returned: zero vectors, pid 0 and a null
            // uid.
            return default(Mymove);
        }
    }

    /// <summary>
    /// Invariant culture keeps the decimal separator a period in any locale. For example, (1.234,
    /// 0, -2) becomes {"x":1.23,"y":0.00,"z":-2.00}; doubled braces emit literal braces.
    /// </summary>
    string vectostring(Vector3 a) {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{\"x\":{0:0.00},\"y\":{1:0.00},\"z\":{2:0.00}}}",
                    a.x, a.y, a.z);
    }

    string vectostring(Vector2 a) {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{\"x\":{0:0.00},\"y\":{1:0.00}}}",
                    a.x, a.y);
    }

    public string ToJson() {
        return string.Format("{{\"at\":{0},\"look\":{1},\"mv\":{2},\"pid\":\"{3}\",\"uid\":\"{4}\"}}", 
            vectostring(at), vectostring(look), vectostring(mv),
            pid, uid);
    }

    /// <summary>
    /// Vectors closer than 0.01 apart are treated as equal.
    /// </summary>
    static bool isdifferent (Vector3 a, Vector3 b) {
        if ((a - b).magnitude > .01f) {
            return true;
        }
        return false;
    }
    static bool isdifferent (Vector2 a, Vector2 b) {
        if ((a - b).magnitude > .01f) {
            return true;
        }
        return false;
    }


    /// <summary>
    /// While the player is moving, position drift alone does not count as a change; only the move
    /// input or the look direction can trigger a send.
    /// </summary>
    public bool changed(Vector3 xat, Myinput g, bool ismoving) {
        if (!ismoving && isdifferent(xat, at)) return true;
        if (isdifferent(g.move, mv)) return true;
        if (isdifferent(g.look, look)) return true;
        return false;
    }
}
