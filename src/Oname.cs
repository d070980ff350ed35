/// <summary>
/// Enumerates named objects such as swords, shields and items, with None last.
/// </summary>
public enum Oname
{
     Sword_copper, Sword_steel, Sword_diamond, Shield_wood, Shield_diamond, Diamond, Grenade, Apple, Frog, Jetpack, Medkit, Chest, Ball, None
}
