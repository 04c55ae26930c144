using Syriren.Engine.Graphics.Animations;

namespace Syriren.Engine.GameObject
{
    /// <summary>
    /// A scene object that only plays its animation set; others drive it through Animator
    /// (e.g. the King and the gatekeepers of the ending throne scene).
    /// </summary>
    public class BasicAnimatedGameObject : AnimatedGameObject
    {
        public new AnimatedObject2d Animator
        {
            get { return base.Animator; }
        }
    }
}
