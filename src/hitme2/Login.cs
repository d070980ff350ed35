/*
 * Carries a player's login result and stats, and converts it to and from JSON with Unity's
 * JsonUtility, which maps JSON keys onto the public fields. A failed parse is logged and turned
 * into a default Login whose isok is false, so callers get an object rather than an exception.
 */
using System;
using UnityEngine;

namespace hitme2
{
    public class Login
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

        /// <summary>
        /// The defaults mark the login as not ok, and the strings start empty rather than null,
        /// with info set to a placeholder.
        /// </summary>
        public Login()
        {
            user = "";
            token = "";
            isok = false;
            info = "nothing";
            host = "";
        }
        public Login(string user, string token, int played, int wins, int gold, int kills, int mmr, int rank, bool isok, string info, string host)
        {
            this.user = user;   
            this.token = token;
            this.played = played;
            this.wins = wins;
            this.gold = gold;
            this.kills = kills;
            this.mmr = mmr;
            this.rank = rank;
            this.isok = isok;
            this.info = info;
            this.host = host;
        }
        /// <summary>
        /// Reads the stats from an array indexed by the Counter enum values, so the array must be
        /// long enough to cover each index used.
        /// </summary>
        public Login(string user, string token, int[] counters, bool isok, string info, string host)
        {
            this.user = user;
            this.token = token;
            this.played = counters[(int)Counter.Played];
            this.wins = counters[(int)Counter.Wins];
            this.gold = counters[(int)Counter.Gold];
            this.kills = counters[(int)Counter.Kills];
            this.mmr = counters[(int)Counter.Mmr];
            this.rank = rank;
            this.isok = isok;
            this.info = info;
            this.host = host;
        }
        public static Login FromJson(string jsonString)
        {
            try {
                return JsonUtility.FromJson<Login>(jsonString);
            } catch (Exception e) {
                // Logs the error message together with the raw input, then records the stack trace
                // before falling back to an empty login.
                World.Warn("mymove {0} [{1}]", e.Message, jsonString);
                World.crash_log("mymove", e.Message, e.StackTrace);
                return new Login();
            }
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
