/*
 * Adds left and right arrows and a value readout to the base settings label. The value is either
 * an integer shown through the Formating pattern or, when Choices is set, an index into that
 * array. Tick takes mouse clicks on the arrows at any time. While the control is selected, Tick
 * also reads player 0's left and right input, repeating every 0.2 seconds while the direction is
 * held. Every change goes through ModifySetting, which clamps or wraps the value, animates the
 * pressed arrow and plays a sound. ModifySetting then calls ChangedValue, which raises
 * JustChangedValue and the callback. Init must run first, because it loads and places the arrows.
 */
using System;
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
    public class SettingsControlValue : SettingsControl
    {
		private const string SETTINGSCONTROL_SETTINGS_ARROWLEFT         = "2d\\Animations\\Menus\\Settings\\ArrowLeft\\Arrowleft";
		private const string SETTINGSCONTROL_SETTINGS_ARROWRIGHT        = "2d\\Animations\\Menus\\Settings\\ArrowRight\\Arrowright";

        /// <summary>
        /// This is both the delay before a held direction starts repeating and the time between
        /// repeats, in seconds.
        /// </summary>
        private const float OPTIONS_DELAY_HOLD_MOVE = 0.2f;

        private AnimatedObject2d   m_leftArrow = new AnimatedObject2d();
        private AnimatedObject2d   m_rightArrow = new AnimatedObject2d();


		private string m_sFormatting = "{0}";
		private string m_sValue = "";

		int m_iValue;
		/// <summary>
		/// While this is null the control is numeric and uses Formating and the min/max range.
		/// Otherwise Value is an index into this array.
		/// </summary>
		string[] m_sChoices = null;

		/// <summary>
		/// ModifySetting treats min as inclusive and max as exclusive. When the two are equal, it
		/// applies no range limit.
		/// </summary>
		int m_iMin;
		int m_iMax;
		/// <summary>
		/// A positive timer means that direction was pressed and may still be held. When the timer
		/// counts down to zero or below, the next repeat step fires.
		/// </summary>
		float m_fPressingLeftTimer;
		float m_fPressingRightTimer;

		bool m_bCanHoldToChange = true;
		bool m_bAllowLoopThru   = true;




        /// <summary>
        ///  Set/Get if the settings should be shown
        /// </summary>
		public override bool Visible
		{
			get { return base.Visible; }
			set
			{
                m_leftArrow.Visible	= value;
                m_rightArrow.Visible = value;
				base.Visible = value;

			}
		}

		public int Value
		{
			get
			{
				return m_iValue;
			}

			set
			{
				m_iValue = value;
				if (m_sChoices == null)
				{
                    // For a Formating of "{0}%" and a value of 50, the shown text is "50%". Set
                    // Formating before Value, because the text is only rebuilt here.
                    m_sValue = String.Format(Formating, m_iValue);
				}
				else
				{
                    // This setter does no clamping. Value must already be a valid index, and
                    // Choices must be set before Value for the text to use it.
                    m_sValue = m_sChoices[m_iValue];
				}
			}
		}

		public bool AllowLoopThru
		{
			get
			{
				return m_bAllowLoopThru;
			}

			set
			{
				m_bAllowLoopThru = value;
			}
		}

		public bool CanHoldToChange
		{
			get
			{
				return m_bCanHoldToChange;
			}

			set
			{
				m_bCanHoldToChange = value;
			}
		}

		public string Formating
		{
			get { return m_sFormatting; }
			set { m_sFormatting = value; }
        }

		
		public string[] Choices
		{
			get { return m_sChoices; }
			set { m_sChoices = value; }
		}

		/// <summary>
        /// Access the current state of the control
        /// </summary>
		public override int CurrentAnimation
        {
            // Reads from the left arrow, but writes to the label and to both arrows. Render checks
            // this value to decide whether to draw the text.
            get { return m_leftArrow.CurrentAnimation; }
            set 
			{
				base.CurrentAnimation = value;
                m_leftArrow.CurrentAnimation = value;
                m_rightArrow.CurrentAnimation = value;
            }
        }


		/// <summary>
		/// Init the object with a label path, position and width
		/// </summary>
		public override void Init(string i_sLabelPath, Vector2 i_vPos, int i_Width)
		{
			base.Init(i_sLabelPath,i_vPos, i_Width);

			// position the value in the center, accounting for the fact that
            // there is other data already on screen
            Vector2 _pos = i_vPos;
			// Worked example: pos.X = 100, width = 80, label set. The left arrow goes at 100 + 135
			// - 40 = 195 and the right arrow at 100 + 135 + 40 + 1 = 276. Render centres the text
			// on 235, between the two.
			if( i_sLabelPath != "" )
				_pos.X += SETTINGSCONTROL_SETTINGS_INFO_OFFSET_X;
			_pos.X -= (i_Width/2);


            // left arrow
            m_leftArrow.AnimationSetPath = SETTINGSCONTROL_SETTINGS_ARROWLEFT;
            m_leftArrow.SetPosition(_pos);

            // position the value in the center, accounting for the fact that
            // there is other data already on screen
            _pos = i_vPos;
            if (i_sLabelPath != "")
                _pos.X += SETTINGSCONTROL_SETTINGS_INFO_OFFSET_X;
            _pos.X += (i_Width/2) + 1;

            // right arrow
            m_rightArrow.AnimationSetPath = SETTINGSCONTROL_SETTINGS_ARROWRIGHT;
            m_rightArrow.SetPosition(_pos);
		}

		/// <summary>
		/// Update
		/// </summary>
		public override void Tick(GameTime i_gameTime)
		{
			base.Tick(i_gameTime);

            m_leftArrow.Tick(i_gameTime);
            // PressLeft sets animation 3. When it finishes, the arrow drops back to animation 2
            // without waiting for further input.
            if (m_leftArrow.Finished && m_leftArrow.CurrentAnimation == 3)
                m_leftArrow.CurrentAnimation = 2;

            m_rightArrow.Tick(i_gameTime);
            if (m_rightArrow.Finished && m_rightArrow.CurrentAnimation == 3)
                m_rightArrow.CurrentAnimation = 2;

			// Mouse clicks on the arrows change the value even when the control is not selected.
			if (Renderer.Singleton.IsMouseVisible)
			{
				Vector2 mousePos = InputManager.Singleton.GetMousePosition();

				if (ClickedLeft(mousePos))
				{
					ModifySetting(-1);
				}
				else if (ClickedRight(mousePos))
				{
					ModifySetting(1);
				}
			}

			if (Selected)
			{
                PlayerController controller = GameInfo.Singleton.Players[0].m_controller;

				// we need to consider that the player might want to hold
				// down left or right to scroll through all the options
				// - lots of options !

				Vector2 dir = controller.GetDirection(false);

				// The left hold check runs before the fresh-press check, so a new left press
				// starts its countdown on the next frame. The right hold check runs after it and
				// starts counting down on the same frame.
				if (m_fPressingLeftTimer > 0)
				{
					if (CanHoldToChange)
					{
						if (dir.X < 0)
						{
							// At 60 fps each frame takes off about 0.0167, so a held direction
							// repeats about every 12 frames.
							m_fPressingLeftTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
							if (m_fPressingLeftTimer <= 0)
							{
								// just set up the next timer and change the setting
								m_fPressingLeftTimer = OPTIONS_DELAY_HOLD_MOVE;
								ModifySetting(-1);
							}
						}
						else
						{
							// Releasing the direction or reversing it cancels the repeat until the
							// next fresh press.
							m_fPressingLeftTimer = 0;
						}
					}
				}

                // When both directions are pressed on the same frame, right wins.
                if (controller.JustPressedRight())
				{
					m_fPressingRightTimer = OPTIONS_DELAY_HOLD_MOVE;
					ModifySetting(+1);
				}
                else if (controller.JustPressedLeft())
				{
					m_fPressingLeftTimer = OPTIONS_DELAY_HOLD_MOVE;
					ModifySetting(-1);
				}

				if (m_fPressingRightTimer > 0)
				{
					if (CanHoldToChange)
					{
						if (dir.X > 0)
						{
							m_fPressingRightTimer -= (float)i_gameTime.ElapsedGameTime.TotalSeconds;
							if (m_fPressingRightTimer <= 0)
							{
								// just set up the next timer and change the setting
								m_fPressingRightTimer = OPTIONS_DELAY_HOLD_MOVE;
								ModifySetting(+1);
							}
						}
						else
						{
							m_fPressingRightTimer = 0;
						}
					}
				}
				
			}

			
		}


		/// <summary>
		/// Render
		/// </summary>
		public override void Render()
		{
            base.Render();

            if (Visible)
            {
                Renderer rend = Renderer.Singleton;

                m_leftArrow.Render();
                m_rightArrow.Render();

                Vector2 pos = m_label.Position2D;

                if( m_label.AnimationSetPath != "" )
                    pos.X += SETTINGSCONTROL_SETTINGS_INFO_OFFSET_X;

                // The text is centred horizontally on the label position plus the info offset and
                // moved down by TextOffsetY. It is skipped while the arrows show animation 0 or 1.
                if (CurrentAnimation != 0 && CurrentAnimation != 1)
                {
                    Vector2 size = rend.MeasureString(FontType, m_sValue);
                    pos.X -= size.X / 2;

                    pos.Y += TextOffsetY;
                    rend.DrawText(FontType, pos, m_sValue, Color.Black);
                }
            }
        }



        /// <summary>
        /// Max is exclusive. SetRange(0, 10) allows 0 through 9. The current Value is not
        /// re-checked against the new range.
        /// </summary>
        public void SetRange( int i_iMin, int i_iMax )
        {
            m_iMin = i_iMin;
            m_iMax = i_iMax;
        }



        protected void PressLeft()
        {
            m_leftArrow.CurrentAnimation = 3;
        }



        protected void PressRight()
        {
            m_rightArrow.CurrentAnimation = 3;
        }


		/// <summary>
		/// A click counts when the left mouse button is released inside the arrow's current frame
		/// rectangle.
		/// </summary>
		private bool ClickedLeft(Vector2 i_vMousePos)
		{
            Rectangle rect = m_leftArrow.GetCurrentFrameRect();

			return InputManager.Singleton.IsMouseLeftJustReleased() && rect.Contains((int)i_vMousePos.X, (int)i_vMousePos.Y);
		}


		private bool ClickedRight(Vector2 i_vMousePos)
		{
            Rectangle rect = m_rightArrow.GetCurrentFrameRect();

            return InputManager.Singleton.IsMouseLeftJustReleased() && rect.Contains((int)i_vMousePos.X, (int)i_vMousePos.Y);
		}


		/// <summary>
		/// Worked example with three choices and Value 2: +1 gives 3, which wraps to 0 when looping
		/// or is held at 2 when not. For the range 0 to 10 with Value 0, -1 gives 9 when looping or
		/// stays at 0.
		/// </summary>
		protected override void ModifySetting(int i_iDiff)
		{
			base.ModifySetting(i_iDiff);

			int iNewValue = Value + i_iDiff;

			if (m_sChoices != null)
			{
				if (iNewValue < 0)
				{
					if (AllowLoopThru)
					{
						iNewValue = m_sChoices.Length - 1;
					}
					else
					{
						iNewValue = 0;
					}
				}
				else if (iNewValue >= m_sChoices.Length)
				{
					if (AllowLoopThru)
					{
						// Subtracting the length, instead of setting 0, keeps the remainder when
						// the step is bigger than one. For example, 2 + 2 with three choices gives
						// 1.
						iNewValue -= m_sChoices.Length;
					}
					else
					{
						iNewValue = m_sChoices.Length - 1;
					}
				}
			}
			else if (m_iMin != m_iMax)
			{
				if (iNewValue < m_iMin)
				{
					if (AllowLoopThru)
					{
						iNewValue = m_iMax - 1;
					}
					else
					{
						iNewValue = m_iMin;
					}
				}
				else if (iNewValue >= m_iMax)
				{
					if (AllowLoopThru)
					{
						iNewValue = m_iMin;
					}
					else
					{
						iNewValue = m_iMax - 1;
					}
				}
			}

			// When clamping leaves the value unchanged, there is no arrow animation, no sound and
			// no callback.
			if (iNewValue != Value)
			{
				if (i_iDiff > 0)
				{
					PressRight();
				}
				else
				{
					PressLeft();
				}

				// Value is assigned before ChangedValue, so the callback sees the new value and
				// the new display text.
				Value = iNewValue;
				AudioManager.Singleton.PlaySound((int)SoundIDs.OptionValueChange);

				// tell anyone that needs to know how the value has changed
				ChangedValue();		
			}
		}
    }
}
