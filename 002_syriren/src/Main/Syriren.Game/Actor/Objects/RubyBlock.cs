namespace Syriren.Game.Actor.Objects
{
    /// <summary>
    /// A ruby brick: a Block that a cannonball does not go through (Ball.OnCollision): the cannonball
    /// bounces on it and hits it like a plain ball.
    /// </summary>
    public class RubyBlock : Block
    {
        public RubyBlock()
            : base()
        {
        }
    }
}
