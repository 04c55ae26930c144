using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Physic
{
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Dynamics.Joints;
    public class CollisionManager
    {
        public bool Locked { get { return false; } }
        public World CollisionWorld { get { return null; } }
        public void Init() { }
        public void Tick(GameTime i_gameTime) { }
        public void Uninit() { }
        public void RenderDebug() { }
        public Body AddBody(Vector2 i_vPos, BodyType i_type, object i_userData) { return null; }
        public void DestroyBody(Body i_body) { }
        public void AddJoint(Joint i_joint) { }
        public void RemoveJoint(Joint i_joint) { }
    }
}
