/*
 * Describes a bitmap font whose glyphs are source rectangles in one texture, indexed by character
 * code minus BaseCharacter, and draws strings with it through the shared renderer. A content
 * reader builds fonts from compiled content, and setting the texture name during that read loads
 * the texture. Drawing moves a pen left to right. A space advances by SpaceSize; each glyph
 * advances by its own width, plus CharacterSpacing when it is not the first character. Characters
 * outside the glyph table are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Syriren.Engine.Graphics;
using Microsoft.Xna.Framework.Content;
using Syriren.Engine.Context;

namespace Syriren.Engine.Graphics.Font
{
    public class GameFont
    {
        string m_sTextureFilename = "";
        public string TextureFilename
        {
            get { return m_sTextureFilename; }
            // The texture is reloaded only when the name changes to a non-empty value. Setting an
            // empty name keeps the texture that was already loaded.
            set 
            {
                if (m_sTextureFilename != value && value != "" )
                {
                    m_texture = ContextManager.Singleton().LoadContent<Texture2D>(value);    
                }

                m_sTextureFilename = value; 
            }
        }

        int m_iWidth = 8;
        public int TiledCharacterWidth
        {
            get { return m_iWidth; }
            set { m_iWidth = value; }
        }

        int m_iHeight = 8;
        public int TiledCharacterHeight
        {
            get { return m_iHeight; }
            set { m_iHeight = value; }
        }

        int m_iBaseline = 8;
        public int Baseline
        {
            get { return m_iBaseline; }
            set { m_iBaseline = value; }
        }

        /// <summary>
        /// Glyph index 0 corresponds to this character code. With the default of 32, 'A' (65) uses
        /// Characters[33].
        /// </summary>
        int m_iBaseCharacterID = 32;
        public int BaseCharacter
        {
            get { return m_iBaseCharacterID; }
            set { m_iBaseCharacterID = value; }
        }

        int m_iSpaceWidth = 4;
        public int SpaceSize
        {
            get { return m_iSpaceWidth; }
            set { m_iSpaceWidth = value; }
        }

        private int m_iSpacing;
        public int CharacterSpacing
        {
            get { return m_iSpacing; }
            set { m_iSpacing = value; }
        }

        List<Rectangle> m_characters = new List<Rectangle>();

        public List<Rectangle> Characters
        {
            get { return m_characters; }
            set { m_characters = value; }
        }
        Texture2D m_texture;

        /// <summary>
        /// Nothing is drawn until a texture has been loaded through TextureFilename.
        /// </summary>
        public void Render(Vector2 i_vpos, string i_text, Color i_color, float i_fScale)
        {
            if (m_texture != null)
            {
                Render(Renderer.Singleton, i_text, i_vpos, m_texture, Characters,
                    CharacterSpacing, BaseCharacter, Baseline, SpaceSize);
            }
        }

        /// <summary>
        /// Draws from a pen that starts above the position by the baseline. Code 32 is handled
        /// before glyph lookup, so a space always advances by the space size. Spacing is added
        /// after a glyph whose index is above 0. Example: for "AB" with widths 5 and 6 and spacing
        /// 1, A is drawn at x and B at x+5, and the pen ends at x+12. Each glyph is copied at its
        /// own size in white.
        /// </summary>
        public static void Render(Renderer i_renderer, string i_sText, Vector2 i_vPos, Texture2D i_texture,
            List<Rectangle> i_characters, int i_spacing, int i_baseCharacter, int i_baseline, int i_spaceSize)
        {
            Vector2 position = i_vPos;
            position.Y -= i_baseline;
            for (int i = 0; i < i_sText.Length; ++i)
            {
                int id = i_sText[i];

                if (id == 32)
                {
                    position.X += i_spaceSize;
                    continue;
                }

                id -= i_baseCharacter;

                if (id < 0 || id >= i_characters.Count)
                    continue;

                Vector2 vSrc = new Vector2(i_characters[id].X, i_characters[id].Y);
                Vector2 vSize = new Vector2(i_characters[id].Width, i_characters[id].Height);

                i_renderer.DrawTexture(i_texture, vSrc, vSize, position, vSize, Color.White);

                position.X += vSize.X;

                if (i > 0)
                    position.X += i_spacing;
            }
        }
    }

    public class GameFontReader : ContentTypeReader<GameFont>
    {
        /// <summary>
        /// A new font is always built, so any existing instance passed in is discarded. The fields
        /// are read in the order the content was written. BaseCharacter is not stored and keeps its
        /// default of 32.
        /// </summary>
        protected override GameFont Read(ContentReader input, GameFont existingInstance)
        {
            GameFont gameFont = existingInstance;
            gameFont = new GameFont()
            {
                TextureFilename = input.ReadString(),
                Baseline = input.ReadInt32(),
                CharacterSpacing = input.ReadInt32(),
                TiledCharacterWidth = input.ReadInt32(),
                TiledCharacterHeight = input.ReadInt32(),
                SpaceSize = input.ReadInt32(),
                Characters = input.ReadObject<List<Rectangle>>()
            };

            return gameFont;
        }
    }
}
