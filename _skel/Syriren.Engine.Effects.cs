using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Effects
{
    public class FX : Syriren.Engine.GameObject.AnimatedGameObject
    {
        public FX(Syriren.Engine.GameObject2d i_owner, string i_sAnimation, Vector3 i_vOffset, bool i_bLoop, bool i_bLinked, bool i_bAutoDispose) { }
        public FX(Syriren.Engine.GameObject2d i_owner, string i_sAnimation) { }      // VARIANT (Pickup.cs)
        public new Syriren.Engine.Graphics.Animations.AnimatedObject2d Animator { get { return null; } }
        public virtual bool Visible { get; set; }
        public bool Disposed { get { return false; } }
        public Vector3 FXOffset { get; set; }
        public void Stop() { }
    }
}
