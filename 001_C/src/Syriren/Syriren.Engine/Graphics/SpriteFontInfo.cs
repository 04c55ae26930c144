/*
 * Wraps a MonoGame SpriteFont, loaded through the context manager, so the font list can draw,
 * measure and look up characters with it. Load must run before the other members, since each of
 * them uses the loaded font. Drawing goes through the Renderer singleton, which floors the
 * position to whole virtual pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine.Context;

namespace Syriren.Engine.Graphics
{
    /// <summary>
    /// A font of the font list that is a MonoGame SpriteFont (".spritefont" entries).
    /// </summary>
    public class SpriteFontInfo : FontInfo
    {
        private SpriteFont m_font;

        public override void Load(string i_sFilename)
        {
            base.Load(i_sFilename);

            m_font = ContextManager.Singleton().LoadContent<SpriteFont>(i_sFilename);
        }

        public override void DrawText(Vector2 pos, string text, Color color, float i_fScale, float i_fPriority)
        {
            Renderer.Singleton.DrawString(m_font, text, pos, color, i_fScale, i_fPriority);
        }

        public override Vector2 MeasureString(string i_sString)
        {
            // The size is at scale 1: the scale passed to DrawText is not applied here.
            return m_font.MeasureString(i_sString);
        }

        public override bool ContainsChar(char i_char)
        {
            return m_font.Characters.Contains(i_char);
        }
    }
}
