using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.GameObject
{
    /// EndingThroneHUD.cs: scene objects looked up by name, Animator used from outside
    public class BasicAnimatedGameObject : AnimatedGameObject
    {
        public new Syriren.Engine.Graphics.Animations.AnimatedObject2d Animator { get { return null; } }
    }
}
