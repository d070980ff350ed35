/// <summary>
/// Enumerates eleven clip kinds numbered 0 to 10, with None last.
/// </summary>
public enum Clips
{
    Swing = 0, Hit = 1, Pickup = 2, Walking = 3, Open = 4, Heal = 5, Swish = 6, Cannon = 7, Shoot = 8, Mehit = 9, None = 10
}
