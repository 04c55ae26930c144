namespace Syriren.Game.Actor.Enemy
{
    /// <summary>
    /// Animation indexes of the wolf kid's animation set (WolfKid.cs).
    /// </summary>
    public enum AnimationType
    {
        /// <summary>
        /// Each member's value is its animation index: WalkUp 0 through WalkSide 3.
        /// </summary>
        WalkUp,
        WalkDown,
        Death,
        WalkSide,
    }
}
