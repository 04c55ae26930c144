using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Controller
{
    using Syriren.System.Input;
    /// VARIANT (MenuBase.cs compares GetControllerType() - which returns InputManager.InputType - with these)
    public enum ControllerType { WiredWithJoystick, WirelessWithGamepad }
    public class BaseController
    {
        public virtual InputManager.InputType GetControllerType() { return InputManager.InputType.None; }
        public virtual void SetController(InputManager.InputType i_type) { }
        public virtual bool Accept() { return false; }
        public virtual bool Cancel() { return false; }
        public virtual bool MouseAccept() { return false; }
        public virtual bool JustPressedUp() { return false; }
        public virtual bool JustPressedDown() { return false; }
        public virtual bool JustPressedLeft() { return false; }
        public virtual bool JustPressedRight() { return false; }
        public virtual bool Disconnected() { return false; }
        public virtual Vector2 GetDirection(bool i_bGetMouseDelta) { return Vector2.Zero; }
        public virtual void Tick(GameTime i_gameTime) { }
    }
}
