using Microsoft.Xna.Framework;

namespace Syriren.Engine.Graphics
{
    /// <summary>
    /// One font of the Renderer's font list. The base class only keeps the asset name:
    /// SpriteFontInfo and GameFontInfo load and draw the font itself.
    /// </summary>
    public class FontInfo
    {
        protected string m_sFilename = "";

        public virtual void Load(string i_sFilename)
        {
            m_sFilename = i_sFilename;
        }

        public virtual void DrawText(Vector2 pos, string text, Color color, float i_fScale, float i_fPriority)
        {
        }

        public virtual Vector2 MeasureString(string i_sString)
        {
            return Vector2.Zero;
        }

        public virtual bool ContainsChar(char i_char)
        {
            return false;
        }
    }
}
