/*
 * JSON message with three map numbers for the map vote; World sends it and hands received ones to
 * the UI.
 */
using UnityEngine;

public struct Vote {

    public int map1;
    public int map2;
    public int map3;

    public static Vote FromJson(string jsonString) {
        return JsonUtility.FromJson<Vote>(jsonString);
    }

    public string ToJson() {
        return JsonUtility.ToJson(this);
    }

    public Vote( int m1, int m2, int m3)
    {
        this.map1 = m1;
        this.map2 = m2;
        this.map3 = m3;
    }
}
