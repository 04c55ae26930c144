using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Context
{
    public class Context
    {
        public virtual Color ClearColor { get { return Color.Black; } }
        public virtual void Init() { }
        public virtual void Load() { }
        public virtual void Reset() { }
        public virtual void Tick(GameTime i_gameTime) { }
        public virtual void Uninit() { }
        public virtual void RegainFocus() { }
        public virtual void LoseFocus() { }
        public virtual void Render() { }
        public virtual void RenderOverDrapes() { }
    }

    public class ContextManager
    {
        public enum FadeState { FS_FadedIn, FS_FadedOut, FADED_IN = FS_FadedIn, FADED_OUT = FS_FadedOut, FadedIn = FS_FadedIn, FadedOut = FS_FadedOut /* VARIANTs */ }
        public ContextManager(Microsoft.Xna.Framework.Game i_game) { }
        public static ContextManager Singleton() { return null; }
        public T LoadContent<T>(string i_sAsset) { return default(T); }
        public bool EditorMode { get { return false; } }
        public bool Ready { get { return false; } }
        public bool ShouldExit { get { return false; } }
        public FadeState Fadestate { get { return FadeState.FS_FadedOut; } }
        public float DrapePos { get; set; }
        public ContentManager GlobalContentManager { get; set; }
        public ContentManager ContentManager { get { return null; } }
        public IServiceProvider Services { get { return null; } }
        public List<ContentManager> PakManager { get { return null; } }
        public Syriren.Engine.System.Popup.Popup Popup { get { return null; } }
        public void Init() { }
        public void Tick(GameTime i_gameTime) { }
        public void Render() { }
        public void LoadDrapes(string i_sLeft, string i_sRight, int i_a, int i_b) { }
        public void QuickSetDrapePos(int i_pos) { }
        public void CloseDrapes() { }
        public void SwitchToContext(string i_sContext) { }
        public void SwitchToContext(string i_sContext, bool i_bPush) { }
        public void SwitchToContext(string i_sContext, double i_fFadeDuration, Color i_color) { }
        public void SwitchToContext(string i_sContext, double i_fFadeDuration, Color i_color, bool i_bPush) { }
        public void PopContext(double i_fFadeDuration, Color i_color) { }
        public void RequestFadeIn(double i_fFadeDuration) { }
        public void RequestFadeOut(double i_fFadeDuration, Color i_color) { }
        public void Exit(double i_fFadeDuration, Color i_color) { }
    }
}
