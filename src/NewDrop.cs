/*
 * Network message for an item put into the world: item name, uid, position, velocity, rotation,
 * the dropping player's pid and a flag, read and written as JSON with JsonUtility.
 */
using UnityEngine;

public struct NewDrop {

    public string uid;
    public string thing;
    public Vector3 pos;
    public Vector3 vel;
    public Quaternion rot;
    public int upid;
    public bool alive;
    
    public static NewDrop FromJson(string jsonString) {
        return JsonUtility.FromJson<NewDrop>(jsonString);
    }

    public string ToJson() {
        return JsonUtility.ToJson(this);
    }

    public NewDrop( string thing, string uid, Vector3 pos, int pid, Quaternion rot, Vector3 vel, bool alive ) {
        this.thing = thing;
        this.uid = uid;
        this.pos = pos;
        this.upid = pid;
        this.rot = rot;
        this.vel = vel;
        this.alive = alive;
    }

    /// <summary>
    /// simpledrop always sets alive false; World passes alive on as isthrown.
    /// </summary>
    public static NewDrop simpledrop( string thing, string uid, Vector3 pos, int pid, Quaternion rot, Vector3 vel ) {
        return new NewDrop( thing, uid, pos, pid, rot, vel, false );
    }
    
}
