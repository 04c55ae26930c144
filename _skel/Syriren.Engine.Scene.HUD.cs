using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Scene.HUD
{
    public class GameHUD : Syriren.Engine.SyrirenObject
    {
        protected const int HUDFONT = 0;
        protected bool m_bPaused;
        public virtual bool Paused { get; set; }
        public Syriren.Engine.Controller.BaseController PauseOwner { get; set; }
        public bool Initialized { get { return false; } }
        public virtual int Width { get { return 0; } }
        public bool OnRightSide { get { return true; } }
        public virtual void Init() { }
        public virtual void Load() { }
        public virtual void Reset() { }
        public virtual void Tick(GameTime i_gameTime) { }
        public virtual void Uninit() { }
        public virtual void RegainFocus() { }
        public virtual void LoseFocus() { }
        public virtual void Render() { }
        public virtual void RenderOverDrapes() { }
        protected virtual void RenderPause(int i_fontType, Vector2 i_vPos, float i_fDimScreen) { }
    }
}
