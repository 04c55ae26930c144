using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine
{
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Dynamics.Contacts;
    using Syriren.Engine.Messaging;
    using Syriren.Engine.Graphics.Animations;

    /// Paddle.cs: spring-like displacement helper (Position/Speed/Acceleration/MaxSpeed, Tick)
    public class Vector3Displacement
    {
        public Vector3 Position { get; set; }
        public Vector3 Speed { get; set; }
        public Vector3 Acceleration { get; set; }
        public Vector3 MaxSpeed { get; set; }
        public void Tick(GameTime i_gameTime) { }
    }
}
