namespace Syriren.Game.Menu
{
    /// <summary>
    /// Animation indexes of the help and options book pages. A page of credits n uses Flip + 2n and
    /// Unflip + 2n; the controller picture has its Razer variants after the idle animation.
    /// </summary>
    public enum Animations
    {
        Flip = 0,
        Unflip = 1,
        Idle = 2,
        RazerFlip = 3,
        RazerUnflip = 4
    }
}
