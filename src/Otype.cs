/// <summary>
/// Enumerates six object categories, from Sword and Food to Misc.
/// </summary>
public enum Otype
{
    Sword, Food, Shield, Money, Powerup, Misc
}
