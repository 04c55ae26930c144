/*
 * Draws two HUD magic slots, A and B, each as an icon with a box frame over it, in enabled or
 * disabled textures. State picks the mode: it gives the index into the icon arrays and the cost
 * rules for each slot. Init loads the textures, choosing the box set by the first player's
 * controller type, then computes the flags. Tick recomputes the flags each frame from State, the
 * player's Magic and the scene's paddle. Render only reads those flags, so Init must run before
 * the first Render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine;
using Syriren.Engine.Context;
using Syriren.Engine.Graphics;
using Syriren.Engine.Scene;
using Syriren.Game.Controller;
using Syriren.Game.Data;

namespace Syriren.Game.Menu.Control
{
    public class MagicHelper
    {
        #region STATIC_FIELDS
        /// <summary>
        /// Prefix joined to every texture name below to form its content path.
        /// </summary>
        private const string MAGIC_BASE_PATH = "HUD\\";
        private const string MAGIC_BOX_A_ENABLED = "iconA_box";
        private const string MAGIC_BOX_A_DISABLED = "iconA_boxOFF";
        private const string MAGIC_BOX_B_ENABLED = "iconB_box";
        private const string MAGIC_BOX_B_DISABLED = "iconB_boxOFF";
        private const string MAGIC_BOX_J_ENABLED = "iconJ_box";
        private const string MAGIC_BOX_J_DISABLED = "iconJ_boxOFF";
        private const string MAGIC_BOX_K_ENABLED = "iconK_box";
        private const string MAGIC_BOX_K_DISABLED = "iconK_boxOFF";

        /// <summary>
        /// Screen positions of the two slots; Render subtracts the scene's horizontal offset from
        /// both.
        /// </summary>
        private static readonly Vector2 MAGIC_ICON_A_POS = new Vector2(331f, 95f);
        private static readonly Vector2 MAGIC_ICON_B_POS = new Vector2(355f, 95f);

        /// <summary>
        /// Icon lists are indexed by MagicType value, so their order must follow Village,
        /// PaddleStart, CloseRange, QuickCast. The enabled and disabled lists hold the same names
        /// for the A talk and launch icons and for the unused B icon, so those slots look the same
        /// in either state.
        /// </summary>
        private static readonly string[] MAGIC_ICONS_A_ENABLED = new string[]
        {
            "iconA_talk",
            "iconA_launch",
            "iconA_cannonball",
            "iconA_fireball",
        };

        private static readonly string[] MAGIC_ICONS_A_DISABLED = new string[]
        {
            "iconA_talk",
            "iconA_launch",
            "iconA_cannonballOFF",
            "iconA_fireballOFF",
        };

        private static readonly string[] MAGIC_ICONS_B_ENABLED = new string[]
        {
            "iconB_unused",
            "iconB_placeball",
            "iconB_control",
            "iconB_alter",
        };

        private static readonly string[] MAGIC_ICONS_B_DISABLED = new string[]
        {
            "iconB_unused",
            "iconB_placeballOFF",
            "iconB_controlOFF",
            "iconB_alterOFF",
        };
        #endregion

        /// <summary>
        /// The enum order indexes the icon arrays, and Count (4) sizes them.
        /// </summary>
        public enum MagicType
        {
            Village,
            PaddleStart,
            CloseRange,
            QuickCast,
            Count,
        }

        #region FIELDS

        /// <summary>
        /// Each array holds one texture per mode and is filled in Init.
        /// </summary>
        private Texture2D[] m_iconsAEnabled = new Texture2D[(int)MagicType.Count];
        private Texture2D[] m_iconsADisabled = new Texture2D[(int)MagicType.Count];
        private Texture2D[] m_iconsBEnabled = new Texture2D[(int)MagicType.Count];
        private Texture2D[] m_iconsBDisabled = new Texture2D[(int)MagicType.Count];

        private Texture2D m_boxAEnabled;
        private Texture2D m_boxADisabled;
        private Texture2D m_boxBEnabled;
        private Texture2D m_boxBDisabled;

        private MagicType m_magicType;
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Setting State does not recompute the flags; a change shows after the next Tick.
        /// </summary>
        public MagicType State 
        {
            get
            {
                return m_magicType;
            }
            set
            {
                m_magicType = value;
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Written by UpdateIcons and read by Render to choose between the enabled and disabled
        /// textures.
        /// </summary>
        private bool m_bADisabled;
        private bool m_bBDisabled;

        /// <summary>
        /// Reset to false in every UpdateIcons call. When it is true, Render mirrors the B icon
        /// horizontally.
        /// </summary>
        private bool m_bFlipBIcon;

        public void Init()
        {
            ContextManager cm = ContextManager.Singleton();
            // The loop length comes from the A enabled list alone, so all four name lists must
            // have that same length (four).
            for (int i = 0; i < MAGIC_ICONS_A_ENABLED.Length; i++)
			{
                m_iconsAEnabled[i] = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_ICONS_A_ENABLED[i]);
                m_iconsADisabled[i] = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_ICONS_A_DISABLED[i]);
                m_iconsBEnabled[i] = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_ICONS_B_ENABLED[i]);
                m_iconsBDisabled[i] = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_ICONS_B_DISABLED[i]); 
			}

            // The first player must exist. Any controller type whose value lies between Joystick1
            // and Joystick4, inclusive, gets the A/B boxes; every other type gets the J/K boxes.
            PlayerController playerController = GameInfo.Singleton.Players[0].m_controller;
            if (playerController.GetControllerType() >= Syriren.System.Input.InputManager.InputType.Joystick1
            && playerController.GetControllerType() <= Syriren.System.Input.InputManager.InputType.Joystick4)
            {
                m_boxAEnabled = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_BOX_A_ENABLED);
                m_boxADisabled = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_BOX_A_DISABLED);
                m_boxBEnabled = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_BOX_B_ENABLED); 
                m_boxBDisabled = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_BOX_B_DISABLED);
            }
            else
            {
                m_boxAEnabled = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_BOX_J_ENABLED);
                m_boxADisabled = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_BOX_J_DISABLED);
                m_boxBEnabled = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_BOX_K_ENABLED);
                m_boxBDisabled = cm.LoadContent<Texture2D>(MAGIC_BASE_PATH + MAGIC_BOX_K_DISABLED);
            }
            // Computes the flags now so that a Render before the first Tick uses current values.
            UpdateIcons();
        }

        public void Uninit()
        {
        }

        public void Tick(GameTime i_gameTime)
        {
            UpdateIcons();
        }

        private void UpdateIcons()
        {
            // Both slots start enabled on each call, so a slot that a mode does not test stays
            // enabled. For example, Village disables only B, and PaddleStart never disables A.
            m_bADisabled = false;
            m_bBDisabled = false;

            m_bFlipBIcon = false;

            GameInfo game = GameInfo.Singleton;
            
            //Find paddle (if exists)
            Actor.Paddle paddle = null;
            // If the scene holds several paddles, the last one in the list is used.
            foreach (Syriren.Engine.Graphics.Playfield.GameObjectLayer.GameObjectData gameObject in Scene2d.Active.GameObject2dList)
            {
                if (gameObject.m_gameObject is Actor.Paddle)
                {
                    paddle = (Actor.Paddle)gameObject.m_gameObject;
                }
            }

            switch (m_magicType)
            {
                case MagicType.Village:
                    m_bBDisabled = true;
                    break;

                // B is enabled only when Magic is at least 30 and a paddle exists whose
                // ShouldShowPlaceBall is true. For example, Magic 30 enables it, while Magic 29.9
                // or no paddle disables it.
                case MagicType.PaddleStart:
                    bool bCanPlace = false;
                    if (paddle != null)
                    {
                        bCanPlace = paddle.ShouldShowPlaceBall;
                    }
                    m_bBDisabled = (game.Magic >= GlobalGameSettings.MAGIC_PLACEBALL_COST && bCanPlace) ? false : true;
                    break;

                // A needs 40 and B needs 30. For example, Magic 35 disables A and enables B.
                case MagicType.CloseRange:
                    m_bADisabled = (game.Magic < GlobalGameSettings.MAGIC_CANNONBALL_COST) ? true : false;
                    m_bBDisabled = (game.Magic < GlobalGameSettings.MAGIC_WING_COST) ? true : false;
                    break;

                // Both slots need 10, and the test is a strict less-than, so Magic of exactly 10
                // enables both.
                case MagicType.QuickCast:
                    m_bADisabled = (game.Magic < GlobalGameSettings.MAGIC_FIREBALL_COST) ? true : false;
                    m_bBDisabled = (game.Magic < GlobalGameSettings.MAGIC_DEFLECT_COST) ? true : false;
                    break;
            }
        }

        /// <summary>
        /// For each slot, the icon is drawn first and its box after it, at the same position.
        /// </summary>
        public void Render()
        {
            Renderer renderer = Renderer.Singleton;
            // Only the horizontal offset is subtracted. For example, with Offset.X 100 the A slot
            // is drawn at (231, 95).
            Vector2 vOffset = new Vector2(Scene2d.Active.Offset.X, 0);
            if (!m_bADisabled)
            {
                renderer.DrawTexture(m_iconsAEnabled[(int)m_magicType], Vector2.Zero, 
                    Vector2.Zero, MAGIC_ICON_A_POS - vOffset, Vector2.Zero, Color.White);
                renderer.DrawTexture(m_boxAEnabled, Vector2.Zero, Vector2.Zero, MAGIC_ICON_A_POS - vOffset,
                    Vector2.Zero, Color.White);
            }
            else
            {
                renderer.DrawTexture(m_iconsADisabled[(int)m_magicType], Vector2.Zero, 
                    Vector2.Zero, MAGIC_ICON_A_POS - vOffset, Vector2.Zero, Color.White);
                renderer.DrawTexture(m_boxADisabled, Vector2.Zero, Vector2.Zero, MAGIC_ICON_A_POS - vOffset,
                    Vector2.Zero, Color.White);
            }

            if (!m_bBDisabled)
            {
                // The B icon uses the longer DrawTexture overload so that m_bFlipBIcon can mirror
                // it.
                renderer.DrawTexture(m_iconsBEnabled[(int)m_magicType], Vector2.Zero, Vector2.Zero, MAGIC_ICON_B_POS - vOffset,
                 Vector2.Zero, 0f, Vector2.Zero, m_bFlipBIcon == true? SpriteEffects.FlipHorizontally : SpriteEffects.None, Color.White, 1f);
                renderer.DrawTexture(m_boxBEnabled, Vector2.Zero, Vector2.Zero, MAGIC_ICON_B_POS - vOffset,
                    Vector2.Zero, Color.White);
            }
            else
            {
                renderer.DrawTexture(m_iconsBDisabled[(int)m_magicType], Vector2.Zero, Vector2.Zero, MAGIC_ICON_B_POS - vOffset,
                 Vector2.Zero, 0f, Vector2.Zero, m_bFlipBIcon == true? SpriteEffects.FlipHorizontally : SpriteEffects.None, Color.White, 1f);
                renderer.DrawTexture(m_boxBDisabled, Vector2.Zero, Vector2.Zero, MAGIC_ICON_B_POS - vOffset,
                    Vector2.Zero, Color.White);
            }
        }
        #endregion
    }
}
