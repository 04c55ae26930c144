/*
 * Runs a door actor that pulls in a ball rolling toward it and then sends it on. A finite state
 * machine drives it through four states: Idle (closed; a locked door spends a key when a ball
 * approaches), Open (watches for an approaching ball), Capture (drags the ball to the door, then
 * acts once the animation finishes) and Uncapture (drags the ball to an exit point and releases it
 * with a push). A linked door receives the ball through a Warp message and enters Uncapture
 * itself. Otherwise the door may start the sacred path or switch to another level context. The
 * m_bIdle and m_bOpen flags tell the DoorDirection setter which animation to show, and m_bCaptured
 * tells RegainFocus that this door was the one that left the level.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Syriren.Engine;
using Syriren.Engine.Graphics;
using Syriren.Engine.Messaging;
using Syriren.Engine.Context;
using Syriren.Engine.Scene;
using Syriren.Engine.Graphics.Playfield;
using Syriren.Engine.Audio;

using Syriren.System.FSM;

using Syriren.Game.Data;

using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Syriren.Game.Actor.Objects
{    
    public class Door : Engine.Actor2d
    {
        /// <summary>
        /// Speed, in units per second, at which the ball is dragged in both Capture and Uncapture;
        /// at 1/60 s per frame a step is 0.5 units.
        /// </summary>
        private const float DOOR_CAPTURE_SPEED = 30f;
		/// <summary>
		/// Distance from the door's position at which a released ball is set down, along the door's
		/// outward axis; Left gives an offset of (16, 0, 0).
		/// </summary>
		private const float DOOR_UNCAPTURED_POS = 16f;
        /// <summary>
        /// Set by BallInRange in Open or by an incoming Warp message, and cleared after handing off
        /// or releasing the ball; CapturedABall reports whether it is non-null, and linked doors
        /// read that.
        /// </summary>
        private Ball m_capturedBall; // Current captured ball
        /// <summary>
        /// Set by RegainFocus for locked doors; makes idle doors show the half-closed animation and
        /// stops them from asking for another key.
        /// </summary>
        private bool   m_bReturnedFromLevel;
        /// <summary>
        /// True only between Enter and Exit of StateIdle; the DoorDirection setter reads it to
        /// choose a closed animation.
        /// </summary>
        private bool   m_bIdle;
        /// <summary>
        /// True only between Enter and Exit of StateOpen; the DoorDirection setter reads it to
        /// choose an opening animation.
        /// </summary>
        private bool   m_bOpen; 
        /// <summary>
        /// Set on entering Capture and Uncapture and cleared on their Exit; RegainFocus reacts only
        /// while it is set.
        /// </summary>
        private bool   m_bCaptured;
        private bool   m_bSacredPath;
        private bool   m_bLockedDoor;
        private Direction m_direction;
        /// <summary>
        /// Radius, in the same units as Position, within which BallInRange considers a ball; the
        /// editor draws it as a red circle.
        /// </summary>
        private float    m_ballAttractZone = 12f; // Distance to attract the ball
        private string m_sGotoLevel = "";
        private bool m_bReturnHere = true;

        /// <summary>
        /// When GetLink returns non-null, the door starts open after Reset and sends captured balls
        /// on to that object instead of acting itself.
        /// </summary>
        private GameObjectLink m_warpTo = new GameObjectLink();

        
        /// <summary>
        /// Stored through DoorDirection as a plain int, so the numeric values matter for saved
        /// data.
        /// </summary>
        public enum Direction
		{
			Top = 0,
			Right = 1,
			Left = 2
		}

        public Door()
        {
  
        }
        
		//-- Data

        [Description("Radius to start attracting the ball")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Category("Class")]
        public float BallAttractZone
        {
            get { return m_ballAttractZone; }
            set { m_ballAttractZone = value; }
        }

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Class)]
        [Category("Class")]
        [Description("Requires a key to open")]
        public bool LockedDoor
        {
            get { return m_bLockedDoor; }
            set { m_bLockedDoor = value; }
        }

        [Description("Once done with next level, come back here.")]
        [Category("Instance")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        public bool ReturnToLevel
        {
            get { return m_bReturnHere; }
            set { m_bReturnHere = value; }
        }

        [Description("Start sacred path.")]
        [Category("Instance")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        public bool SacredPath
        {
            get { return m_bSacredPath; }
            set { m_bSacredPath = value; }
        }

        [Category("Instance")]
        [Description("Level to transition to")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        public string GoToLevel
        {
            get { return m_sGotoLevel; }
            set { m_sGotoLevel = value; }
        }

        [Category("Instance")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        [TypeConverter(typeof(EnumTypeConverter))]
        [Description("Door direction")]
        [EnumType(typeof(Door.Direction))]
        public int DoorDirection
        {
            // The setter also refreshes the animation, so the state Enter steps assign
            // DoorDirection to itself to redraw; in Capture and Uncapture only the direction is
            // stored.
            get { return (int)m_direction; }
            set 
            {
                m_direction = (Direction)value;
                if(m_bIdle)
                {
                    switch (m_direction)
                    {
                        case Direction.Top:
                            // A locked door that has been used and returned from shows the
                            // half-closed frame instead of the closed one.
                            Animator.CurrentAnimation = (m_bReturnedFromLevel) ? GfxEnums.DOOR_TOP_HALF_CLOSED : GfxEnums.DOOR_TOP_CLOSED;
                            Animator.HorizontalFlipped = false;
                            break;
                        case Direction.Right:
                            Animator.CurrentAnimation = (m_bReturnedFromLevel) ? GfxEnums.DOOR_SIDE_HALF_CLOSED : GfxEnums.DOOR_SIDE_CLOSED;
                            Animator.HorizontalFlipped = false;
                            break;
                        case Direction.Left:
                            Animator.CurrentAnimation = (m_bReturnedFromLevel) ? GfxEnums.DOOR_SIDE_HALF_CLOSED : GfxEnums.DOOR_SIDE_CLOSED;
                            // Left has no graphics of its own; it reuses the side animation
                            // mirrored horizontally.
                            Animator.HorizontalFlipped = true;
                            break;
                    }
                }
                else if(m_bOpen)
                {
                    switch (m_direction)
                    {
                        case Direction.Top:
                            Animator.CurrentAnimation = GfxEnums.DOOR_TOP_OPENING;
                            Animator.HorizontalFlipped = false;
                            break;
                        case Direction.Right:
                            Animator.CurrentAnimation = GfxEnums.DOOR_SIDE_OPENING;
                            Animator.HorizontalFlipped = false;
                            break;
                        case Direction.Left:
                            Animator.CurrentAnimation = GfxEnums.DOOR_SIDE_OPENING;
                            Animator.HorizontalFlipped = true;
                            break;
                    }
                }
            }
        }
        
        [Description("Door to teleport ball to")]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.PS_Instance)]
        [Category("Instance")]
        public GameObjectLink WarpToDoor
        {
            get { return m_warpTo; }
            // The state is chosen from the link's name here (empty means Idle), while Reset
            // decides from whether GetLink returns an object.
            set
            {
                m_warpTo = value;
                if (m_warpTo.Name == "")
                    m_fsm.ChangeState(new FSM.State(StateIdle));
                else
                    m_fsm.ChangeState(new FSM.State(StateOpen));
            }
        }       
        
		public bool CapturedABall
		{
			get { return (m_capturedBall != null); }
		}
		
        //-- Init/ Reset etc. 
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Clears the capture and state flags before choosing the starting state, so leftover flags
        /// from before the reset cannot affect the animation picked on Enter.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_capturedBall = null;
            m_bReturnedFromLevel = false;
            m_bOpen = false;
            m_bIdle = false;
            m_bCaptured = false;
            if(m_warpTo.GetLink() == null)
                m_fsm.SetState(new FSM.State(StateIdle));  
            else
                m_fsm.SetState(new FSM.State(StateOpen));        
        }

        public override void Tick(GameTime gameTime)
        {
          
            base.Tick(gameTime);
        }

        public override void Render()
        {       
            base.Render();       
        }

        public override void RenderEditor()
        {
            base.RenderEditor();
            // Shown only for the selected door, so the attract radius can be tuned in the editor.
            if (Selected)
                Renderer.Singleton.DrawCircle(Position2D, BallAttractZone, Color.Red);
        }

        /// <summary>
        /// Handles two messages: Open comes from other objects and opens the door, and Warp comes
        /// from an upstream door passing its captured ball here.
        /// </summary>
        public override void ProcessMessage(SyrirenObject i_sender, int i_messageType, MessageExtraInfo i_param)
        {
            base.ProcessMessage(i_sender, i_messageType, i_param);

			// Opening
			if(i_messageType == (int)MessageType.Open)
			{
				AudioManager.Singleton.PlaySound((int)SoundIDs.GateOpen);
				m_fsm.ChangeState(new FSM.State(StateOpen));
			}
			// Warping ball back
			else if(i_messageType == (int)MessageType.Warp)
			{				
			    // This is coming from a upstream door => Open handles capturing / downstream 
                // door => This one
				m_capturedBall = (Ball)((WarpMessageInfo)i_param).m_object;				
                // The ball is placed one unit above the door's position; StateUncapture then drags
                // it from there to the exit point.
                m_capturedBall.Position = Position + new Vector3(0f, 1f, 0f);
                m_fsm.ChangeState(new FSM.State(StateUncapture));
			}
        }

        /// <summary>
        /// Runs when this context becomes active again after the door switched to GoToLevel. A
        /// locked door is marked as returned, so that it shows half-closed and no longer spends
        /// keys, and the door drops back to Idle.
        /// </summary>
        public override void RegainFocus()
        {
            base.RegainFocus();
            if (m_sGotoLevel != "" && m_bCaptured)
            {
                if (LockedDoor)
                    m_bReturnedFromLevel = true;  
                m_fsm.ChangeState(new FSM.State(StateIdle));             
            }
        }

        /// <summary>
        /// Scans the active scene's objects for the first Ball, in list order, that is not being
        /// placed, lies within BallAttractZone and moves toward the door. It compares unit vectors:
        /// a dot product below -0.5 means the velocity points within 60 degrees of the door. For a
        /// ball at (5, 0) relative to the door moving at (-3, 0), the dot product is (1, 0)·(-1, 0)
        /// = -1, so the ball is returned. A resting ball, or one exactly on the door, gives a dot
        /// product of 0 and is ignored.
        /// </summary>
        private Ball BallInRange()
        {
            Scene2d scene = Scene2d.Active;

            foreach (GameObjectLayer.GameObjectData data in scene.GameObject2dList)
            {
                if (data.m_gameObject is Ball)
                {
                    Ball ball = (Ball)data.m_gameObject;
                    if (!ball.PlacingBall)
                    {
                        Vector3 dir = ball.Position - Position;
                        if (dir.Length() <= BallAttractZone)
                        {                          
                            // If the ball is moving towards it
                            float dot = 0f;
                            Vector2 ballVel = ball.BodyComponent.LinearVelocity;
                            if(ballVel.Length() > 0f)
                                ballVel.Normalize();
                            Vector2 doorToBall = new Vector2(dir.X, dir.Y);
                            if (dir.Length() > 0f)
                                doorToBall.Normalize();
                            dot = SyrirenMath.Dot(doorToBall, ballVel);
                            if (dot < -0.5f)
                                return ball;
                        }
                    }
                }
            }

            return null;
        }

        #region StateIdle       

        /// <summary>
        /// On Enter, the closed animation is refreshed. On Update, only a locked door that has not
        /// been returned from does anything: an approaching ball plus at least one key costs one
        /// key and opens it. An unlocked idle door waits for an Open message or a WarpToDoor link.
        /// </summary>
        public void StateIdle(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch(i_stateStep)
            {
                case FSM.StateStep.Enter:
					m_bIdle = true;
                    DoorDirection = DoorDirection;
                    break;
                case FSM.StateStep.Update:
                    if (!m_bReturnedFromLevel && LockedDoor) // Locked door                    
                    {
                        Ball ball = BallInRange();
                        if (ball != null && GameInfo.Singleton.Keys > 0)
                        {
                            GameInfo.Singleton.Keys--;
                            AudioManager.Singleton.PlaySound((int)SoundIDs.GateOpen);
                            m_fsm.ChangeState(new FSM.State(StateOpen));
                            return;
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
					m_bIdle = false;
                    break;
            }
        }
        #endregion  

        #region StateOpen        
        /// <summary>
        /// On Enter, the ball reference is cleared and the opening animation is set to hold. On
        /// Update, the door looks for an approaching ball and moves to Capture when it finds one.
        /// </summary>
        public void StateOpen(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
			switch(i_stateStep)
            {
				case FSM.StateStep.Enter:
					m_bOpen = true;
					DoorDirection = DoorDirection;
                    Animator.CycleOnLastFrame = true;
                    m_capturedBall = null;
					break;
                case FSM.StateStep.Update:
                    // Check if there is no ball in another door on hold that we want to warp
                    if (m_warpTo.GetLink() == null || !(m_warpTo.GetLink() is Door) || !((Door)m_warpTo.GetLink()).CapturedABall)
                    {                     
                        m_capturedBall = BallInRange();
                        if (m_capturedBall != null)
                            m_fsm.ChangeState(new FSM.State(StateCapture));
                    }
                    break;
				case FSM.StateStep.Exit:
					m_bOpen = false;
                    break;
            }
		}
        #endregion

        #region StateCapture        
        /// <summary>
        /// On Enter, the ball is handed over to the door through Capture(true, zero). On Update,
        /// the ball is moved toward the door's position by one step per frame. Once it is within
        /// one step, nothing further happens until the opening animation has finished; the ball
        /// then stays where it is rather than being snapped to the door.
        /// </summary>
        public void StateCapture(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch(i_stateStep)
            {
                case FSM.StateStep.Enter:
					m_capturedBall.Capture(true, Vector2.Zero);
					m_bCaptured = true;
                    break;
                case FSM.StateStep.Update:
                    if (!m_capturedBall.Disappeared)
                    {
                        Vector3 delta = Position - m_capturedBall.Position;
                        float camDistance = DOOR_CAPTURE_SPEED * (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (camDistance > delta.Length())
                        {
							if(Animator.Finished)
							{
                                // With a link, the ball is passed on in a Warp message, which
                                // makes the target place it and enter Uncapture, and this door
                                // returns to Open for the next ball.
                                if (m_warpTo.GetLink() != null)
                                {
                                    WarpMessageInfo info = new WarpMessageInfo();
                                    info.m_object = m_capturedBall;
                                    m_warpTo.GetLink().ProcessMessage(this, (int)MessageType.Warp, info);
                                    m_capturedBall = null;
                                    m_fsm.ChangeState(new FSM.State(StateOpen));
                                }
                                else
                                {                                    
                                    // Without a link, the ball is first set to be released here,
                                    // and the door may then leave the level; the break statements
                                    // end the frame right after a level change.
                                    m_fsm.ChangeState(new FSM.State(StateUncapture));
                                    if (SacredPath)
                                    {
                                        // Starting the sacred path resets the game info to level 0
                                        // and restarts that level before jumping to it.
                                        GameInfo game = GameInfo.Singleton;
                                        game.OnSacredChildPath = true;
                                        game.CurrentLevel = 0;
                                        game.StartLevel();
                                        game.ResetLevel();
                                        LevelInfoData.GotoLevel(true);
                                        break;           
                                    }
                                    else if (m_sGotoLevel != "")
                                    {
                                        if (ReturnToLevel)
                                            ContextManager.Singleton().SwitchToContext(m_sGotoLevel, 1.0, Color.Black,ReturnToLevel);
                                        else
                                        {
                                            ContextManager.Singleton().CloseDrapes();
                                            ContextManager.Singleton().SwitchToContext(m_sGotoLevel, ReturnToLevel);
                                        }
                                        break;
                                    }
                                }
							}
                        }
                        else
                        {
                            // The ball moves one step along the unit direction; at 30 units per
                            // second and 1/60 s it advances 0.5 units toward the door.
                            delta.Normalize();
                            Vector3 move = delta * camDistance;
                            m_capturedBall.Position += (move);                            
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
					m_bCaptured = false;
                    break;
            }

        }
        #endregion

        #region StateUncapture
        /// <summary>
        /// On Update, the ball is dragged toward the exit point, which is the door position plus a
        /// 16-unit offset facing out of the door. Once it is within one step, it is snapped there,
        /// released with a push and forgotten.
        /// </summary>
        public void StateUncapture(FSM.StateStep i_stateStep, GameTime i_gameTime)
        {
            switch (i_stateStep)
            {
                case FSM.StateStep.Enter:
                    m_bCaptured = true;
                    break;
                case FSM.StateStep.Update:
                    if (!m_capturedBall.Disappeared)
                    {
                        // Left doors push out along +X, Right along -X, and Top along +Y; for
                        // example, a Right door at (100, 50) has its exit point at (84, 50).
                        Vector3 offsetWithDoor = Vector3.Zero;
                        switch (m_direction)
                        {
                            case Direction.Left:
                                offsetWithDoor = new Vector3(1f, 0f, 0f);
                                break;
                            case Direction.Right:
                                offsetWithDoor = new Vector3(-1f, 0f, 0f);
                                break;
                            case Direction.Top:
                                offsetWithDoor = new Vector3(0f, 1f, 0f);
                                break;
                        }
                        offsetWithDoor *= DOOR_UNCAPTURED_POS; // Closest position to the door

                        Vector3 delta = offsetWithDoor + Position - m_capturedBall.Position;
                        float camDistance = DOOR_CAPTURE_SPEED * (float)i_gameTime.ElapsedGameTime.TotalSeconds;
                        if (camDistance > delta.Length())
                        {
                            m_capturedBall.Position = Position + offsetWithDoor;

                            // Give it a kick start
                            Vector2 dir = new Vector2(0f, 1f);
                            if (m_direction == Direction.Left)
                                dir.X = 1f;
                            else if (m_direction == Direction.Right)
                                dir.X = -1f;
                            dir.Normalize();
                            m_capturedBall.Capture(false, dir);                            

                            // A linked door goes back to Open to catch the next ball; an unlinked
                            // one closes into Idle.
                            m_capturedBall = null;
                            if (m_warpTo.GetLink() != null)
                                m_fsm.ChangeState(new FSM.State(StateOpen));
                            else
                                m_fsm.ChangeState(new FSM.State(StateIdle));
                        }
                        else
                        {
                            delta.Normalize();
                            Vector3 move = delta * camDistance;
                            m_capturedBall.Position += (move);
                        }
                    }
                    break;
                case FSM.StateStep.Exit:
                    m_bCaptured = false;
                    break;
            }

        }
        #endregion
    }
}
