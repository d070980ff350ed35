/*
 * Defines the JSON payloads for item pickups and for open or closed state; each type converts
 * itself to and from JSON through JsonUtility and is built through its constructor.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;


public struct DoPickup
{
    public string uid;

    public string thing;

    public int upid;

    public int rand;

    public static DoPickup FromJson(string jsonString)
    {
        return JsonUtility.FromJson<DoPickup>(jsonString);
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
    public DoPickup(Anitem item, int upid)
    {
        // thing holds the item's oname converted to text.
        thing = item.oname.ToString();
        uid = item.uid;
        this.upid = upid;
        // The integer Random.Range excludes its upper bound, so rand is a value from 0 to 31999.
        rand = Random.Range(0, 32000);
    }
}

public struct DoOpen
{
    public string name;
    public bool isopen;

    public static DoOpen FromJson(string jsonString)
    {
        return JsonUtility.FromJson<DoOpen>(jsonString);
    }
    public string ToJson()
    {
        return JsonUtility.ToJson(this);
    }
    public DoOpen(string name, bool isopen)
    {
        this.name = name;
        this.isopen = isopen;
    }

}
