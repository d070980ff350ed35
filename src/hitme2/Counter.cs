/*
 * Labels seven per-player values, numbered 0 to 6, in Counter.
 */
namespace hitme2
{
    public enum Counter { Played = 0, Wins = 1, Gold = 2, Kills = 3, Mmr = 4, Lastlogin = 5, Salt = 6 }
}
