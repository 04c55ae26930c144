using Syriren;
using Syriren.Game;
using Syriren.Engine;
using Syriren.Engine.Graphics;
using Microsoft.Xna.Framework;
using Syriren.System.Input;
using Syriren.Engine.Graphics.Animations;
using Syriren.Engine.Audio;
using Syriren.Game.Controller;
using Syriren.Engine.System.Localisation;


namespace Syriren.Game.Menu.Control
{
    /// <summary>
    /// Menu Control
    /// </summary>
    public class SettingsControl
    {
        /// <summary>
        /// Called with no arguments after a value change; read the new value from the control
        /// itself.
        /// </summary>
        public delegate void SettingChanged();

		/// <summary>
		/// Horizontal shift from the label to the value area. SettingsControlValue applies it only
		/// when a label path was given.
		/// </summary>
		protected const int	SETTINGSCONTROL_SETTINGS_INFO_OFFSET_X          =   135;

        protected AnimatedObject2d   m_label = new AnimatedObject2d();

        int m_iTextOffsetY;
        int m_iFontType;

        bool m_bSelected;
        bool m_bJustChanged;

        SettingChanged m_valueChangedCallback;


        /// <summary>
        ///  Set/Get if the settings should be shown
        /// </summary>
        public virtual bool Visible
        {
            get { return m_label.Visible; }
            set { m_label.Visible = value; }
        }


        /// <summary>
        /// Check if the settings value was changed this frame
        /// </summary>
        public bool JustChangedValue
        {
            get { return m_bJustChanged; }
            private set { m_bJustChanged = value; }
        }


        /// <summary>
        /// Access the current state of the control
        /// </summary>
        public virtual int CurrentAnimation
        {
            get { return m_label.CurrentAnimation; }
            set { m_label.CurrentAnimation = value; }
        }


        /// <summary>
        /// The offset for the settings. Useful for up/down settings
        /// </summary>
        public int TextOffsetY
        {
            get { return m_iTextOffsetY; }
            set { m_iTextOffsetY = value; }
        }


        /// <summary>
        /// The Font type of your value
        /// </summary>
        public int FontType
        {
            get { return m_iFontType; }
            set { m_iFontType = value; }
        }

        /// <summary>
        /// Check if contorl is selected
        /// </summary>
        public bool Selected
        {
            get { return m_bSelected; }
            private set { m_bSelected = value; }
        }


        /// <summary>
        /// Assignment replaces any earlier callback; only one listener is held.
        /// </summary>
        public SettingsControl.SettingChanged Callback
        {
            set { m_valueChangedCallback = value; }
        }




        /// <summary>
        /// Init the object with a label path and position
        /// </summary>
        public virtual void Init(string i_sLabelPath, Vector2 i_vPos, int i_Width)
        {
            // text label
            m_label.AnimationSetPath = i_sLabelPath;
            m_label.SetPosition(i_vPos);
        }

        
        /// <summary>
        /// Update
        /// </summary>
        public virtual void Tick(GameTime i_gameTime)
        {
            // The flag is cleared at the start of every Tick, so it stays true only until the next
            // Tick after a change. Derived classes must call base.Tick before handling input, or
            // this frame's change would be wiped.
            JustChangedValue = false;

            m_label.Tick(i_gameTime);
        }



        /// <summary>
        /// Render
        /// </summary>
        public virtual void Render()
        {
            if (Visible)
            {
                Renderer rend = Renderer.Singleton;
                // A control created with no label path draws no label.
                if (m_label.AnimationSetPath != "")
                    m_label.Render();
            }
        }



        /// <summary>
        /// Select control/item
        /// </summary>
        public void Select()
        {
            m_label.CurrentAnimation = 3;
            Selected = true;
        }



        /// <summary>
        /// Unselect control/item
        /// </summary>
        public void Unselect()
        {
            m_label.CurrentAnimation = 2;
            Selected = false;
        }



        /// <summary>
        /// The base does nothing. Overrides compute the new value and call ChangedValue when it
        /// differs.
        /// </summary>
        protected virtual void ModifySetting(int i_iDiff)
		{
			
		}

        /// <summary>
        /// The flag is set before the callback runs, so the callback already sees JustChangedValue
        /// as true.
        /// </summary>
        protected void ChangedValue()
        {
            JustChangedValue = true;

            if (m_valueChangedCallback != null)
                m_valueChangedCallback();
		}
    }
}
