using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.Engine.Graphics
{
    public class Renderer
    {
        public enum Alignement { Left, Center, Right }
        public enum Fonts { Arial7 }                       // VARIANT (Inventory.cs: (uint)Renderer.Fonts.Arial7)
        public static Renderer Singleton { get { return null; } }
        public static float ForcedScale;
        public static Renderer CreateSingleton(Microsoft.Xna.Framework.Game i_game, bool i_bWindowed) { return null; }
        public bool IsMouseVisible { get; set; }
        public bool HasNoMouse { get; set; }
        public bool Fullscreen { get; set; }
        public GraphicsDeviceManager GraphicsMgr { get { return null; } }
        public Vector2 ScreenSize { get { return Vector2.Zero; } }
        public Vector2 Offset { get; set; }
        public Color ClearColor { get; set; }
        public FontManager Fontmanager { get { return null; } }
        public void Init() { }
        public void Tick(GameTime i_gameTime) { }
        public void SetBackBuffer() { }
        public void SetCursorPath(string i_sPath) { }
        public void LoadFonts(string[] i_fonts) { }
        public void Begin(bool i_bClear, Vector2 i_vOffset) { }
        public void Begin(bool i_bClear, Vector2 i_vOffset, SpriteSortMode i_sortMode) { }
        public void End() { }
        public void DrawRectangle(Rectangle i_rect, Color i_color) { }
        public void DrawBox(Rectangle i_rect, Color i_color) { }
        public void DrawCircle(Vector2 i_center, float i_radius, Color i_color) { }
        public void DrawLine(Vector2 i_from, Vector2 i_to, Color i_color) { }
        public void DrawTexture(Texture2D i_tex, Vector2 i_src, Vector2 i_srcSize, Vector2 i_pos, Vector2 i_size, Color i_color) { }
        public void DrawTexture(Texture2D i_tex, Vector2 i_src, Vector2 i_srcSize, Vector2 i_pos, Vector2 i_size, float i_rotation, Vector2 i_origin, SpriteEffects i_effects, Color i_color, float i_depth) { }
        public void DrawText(Vector2 i_pos, string i_text, Color i_color) { }
        public void DrawText(Vector2 i_pos, string i_text) { }                        // VARIANT (BallLauncher.cs debug)
        public void DrawText(int i_font, Vector2 i_pos, string i_text) { }
        public void DrawText(int i_font, Vector2 i_pos, string i_text, Color i_color) { }
        public void DrawTextAligned(int i_font, Vector2 i_pos, string i_text, Color i_color, Alignement i_align) { }
        public Vector2 MeasureString(int i_font, string i_text) { return Vector2.Zero; }
    }

    public class FontManager
    {
        public FontInfo GetFontInfo(int i_font) { return null; }
    }

    public class FontInfo
    {
        public virtual void Load(string i_sFilename) { }
        public virtual void DrawText(Vector2 pos, string text, Color color, float i_fScale, float i_fPriority) { }
        public virtual Vector2 MeasureString(string i_sString) { return Vector2.Zero; }
        public virtual bool ContainsChar(char i_char) { return false; }
    }
}
