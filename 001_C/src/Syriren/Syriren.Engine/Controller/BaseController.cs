/*
 * Defines the set of queries that game code asks of any input source: accept, cancel, mouse
 * accept, edge-triggered directional presses, disconnection and a direction vector. Each base
 * member returns a neutral answer (false, Vector2.Zero or InputType.None) and SetController and
 * Tick do nothing, so a plain instance behaves as a controller that never presses anything.
 * Subclasses override the members they support.
 */
using Microsoft.Xna.Framework;
using Syriren.System.Input;

namespace Syriren.Engine.Controller
{
    /// <summary>
    /// What a player (or an AI) gives as orders, whatever the device. Directions have +Y up.
    /// The base class gives no orders.
    /// </summary>
    public class BaseController
    {
        public virtual InputManager.InputType GetControllerType()
        {
            return InputManager.InputType.None;
        }

        public virtual void SetController(InputManager.InputType i_type)
        {
        }

        public virtual bool Accept()
        {
            return false;
        }

        public virtual bool Cancel()
        {
            return false;
        }

        public virtual bool MouseAccept()
        {
            return false;
        }

        public virtual bool JustPressedUp()
        {
            return false;
        }

        public virtual bool JustPressedDown()
        {
            return false;
        }

        public virtual bool JustPressedLeft()
        {
            return false;
        }

        public virtual bool JustPressedRight()
        {
            return false;
        }

        public virtual bool Disconnected()
        {
            return false;
        }

        /// <summary>
        /// The base class ignores i_bGetMouseDelta and reports no direction.
        /// </summary>
        public virtual Vector2 GetDirection(bool i_bGetMouseDelta)
        {
            return Vector2.Zero;
        }

        public virtual void Tick(GameTime i_gameTime)
        {
        }
    }
}
