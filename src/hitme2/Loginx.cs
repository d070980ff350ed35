/*
 * Mirrors Login's fields and JSON round trip, but FromJson swallows any parse failure and returns
 * a default instance with isok false and empty user and token.
 */
using UnityEngine;

namespace hitme2
{
    public class Loginx
    {
        public string user;
        public string token;
        public string info;
        public int played;
        public int wins;
        public int gold;
        public int kills;
        public int mmr;
        public int rank;
        public bool isok;
        public string host;
        
        public Loginx()
        {
            user = "";
            token = "";
            isok = false;
            info = "nothing";
            host = "";
        }
        public static Loginx FromJson(string jsonString)
        {
            try {
                return JsonUtility.FromJson<Loginx>(jsonString);
            } catch {
                return new Loginx();
            }
        }
        
        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
