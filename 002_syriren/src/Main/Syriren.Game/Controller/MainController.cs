/*
 * Adds game-specific action queries on top of BaseController. Every query here returns false, so a
 * derived controller reports an action only if it overrides that query.
 */
namespace Syriren.Game.Controller
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using Syriren.Engine.Controller;

    public class MainController: BaseController
    {
        #region Interface
        /// <summary>
        /// Because these are defaults, a subclass that overrides nothing reads as never throwing,
        /// casting or using turbo.
        /// </summary>
        public virtual bool ThrowBall()
        {
            return false;
        }
        public virtual bool UseMagicA()
        {
            return false;
        }
        public virtual bool UseMagicB()
        {
            return false;
        }
        public virtual bool TurboPressed()
        {
            return false;
        }
        #endregion
    }
}
