/*
 * Drives real levels through GameRunner: each test starts a Normal quest at a chosen world and
 * level, waits for the HUD to go idle, and throws the ball with J. It then places the ball or
 * spawns objects by hand and runs frames to check bounces, pause, pickups, level end and game
 * over. Progress is judged by the name of the method an object's FSM is in, read by reflection
 * through Private.Get. StateOf, HudState and Objects are the probes each test polls with Until,
 * and Objects needs an active scene.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine;
using Syriren.Engine.Scene;
using Syriren.Game;
using Syriren.Game.Actor;
using Syriren.Game.Actor.Objects;
using Syriren.Game.Actor.Pickups;
using Syriren.Game.HUD;
using Syriren.System.Helper;
using Syriren.Game.Data;
using Syriren.System.FSM;
using Xunit;

namespace Syriren.Tests
{
    public class LevelTests
    {
        /// <summary>
        /// Reads the object's private m_fsm, then that FSM's m_currentState, and returns the name
        /// of the state's method. No current state gives an empty string, so the result can be
        /// compared with a state name without a null check. Private.Get throws ArgumentException if
        /// either field is missing.
        /// </summary>
        public static string StateOf(object i_object)
        {
            FSM.State l_state = (FSM.State)Private.Get(Private.Get(i_object, "m_fsm"), "m_currentState");
            return l_state == null ? "" : l_state.Method.Name;
        }

        /// <summary>
        /// Gives an empty string while the active context is not a Scene2d or has no HUD, so an
        /// Until condition keeps waiting during loading instead of throwing.
        /// </summary>
        public static string HudState(GameRunner i_runner)
        {
            Scene2d l_scene = i_runner.ActiveContext as Scene2d;
            return l_scene != null && l_scene.HUD != null ? StateOf(l_scene.HUD) : "";
        }

        /// <summary>
        /// Keeps only active objects of type T, in the scene's list order. Each call builds a new
        /// list, so Objects&lt;Paddle&gt;()[0] needs at least one active paddle at that moment.
        /// </summary>
        public static List<T> Objects<T>() where T : GameObject2d
        {
            return Scene2d.Active.GameObject2dList.Select(d => d.m_gameObject).OfType<T>().Where(o => o.Active).ToList();
        }

        /// <summary>A new quest on Normal, then the given level of a world, as LevelInfoData goes to it.</summary>
        public static void StartLevel(GameRunner i_runner, int i_iWorld, int i_iLevel)
        {
            MainMenuTests.PressStart(i_runner);
            // The save is cleared and set to Normal in place, rather than through the New Quest
            // menu, so every test starts from the same lives and progress.
            GameInfo.Singleton.Save.Reset();
            GameInfo.Singleton.Save.m_difficulty = (int)GameInfo.DifficultyLevels.Normal;
            GameInfo.Singleton.ResetLives();
            GameInfo.Singleton.OnIntroLevel = false;
            GameInfo.Singleton.CurrentWorld = i_iWorld;
            GameInfo.Singleton.StartWorld();            // as the world map does
            GameInfo.Singleton.CurrentLevel = i_iLevel;
            LevelInfoData.GotoLevel(true);
            // The level counts as started once the HUD's FSM reaches StateIdle; 15 s of game time
            // is 900 frames.
            i_runner.Until(() => HudState(i_runner) == "StateIdle", 15f, "the level to start");
        }

        /// <summary>Throws the ball from the paddle with J and returns it.</summary>
        public static Ball Throw(GameRunner i_runner)
        {
            // Up to 10 s (600 frames) for the paddle to hold the ball; Press then holds J for 3
            // frames and releases it for 3.
            i_runner.Until(() => Objects<Paddle>().Count > 0 && StateOf(Objects<Paddle>()[0]) == "StateThrowBall", 10f, "the paddle to hold the ball");
            i_runner.Press(Keys.J);
            Ball l_ball = Objects<Ball>()[0];
            // The first active ball is taken, and it must be rolling within 2 s (120 frames).
            i_runner.Until(() => StateOf(l_ball) == "StateRoll", 2f, "the ball to roll");
            return l_ball;
        }

        [Fact]
        public void TheBallBouncesOffABrickAtTopSpeedAndBreaksIt()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartLevel(l_runner, 1, 0);
                Ball l_ball = Throw(l_runner);
                // The breakable one-HP brick with the largest Y is picked. Y grows downward here,
                // since a ball with positive Y velocity falls, so this is the lowest such brick.
                Block l_block = Objects<Block>().Where(b => b.Breakable && b.MaxHP == 1).OrderByDescending(b => b.Position.Y).First();

                // straight up at the brick from 40 px below it, at the ball's top speed
                l_ball.CurrentSpeed = l_ball.GetMaxSpeed();
                l_ball.Position = l_block.Position + new Vector3(0, 40, 0);
                l_ball.BodyComponent.LinearVelocity = new Vector2(0, -l_ball.GetMaxSpeed());
                // 20 frames is a third of a second.
                l_runner.Frames(20);

                // Either the HP reached zero or the block was deactivated.
                Assert.True(l_block.HP <= 0 || !l_block.Active);
                Assert.True(l_ball.BodyComponent.LinearVelocity.Y > 0, "the ball comes back down");
                // A ball still below the brick's position after a bounce at top speed shows it did
                // not tunnel through the brick.
                Assert.True(l_ball.Position.Y > l_block.Position.Y, "the ball did not pass through the brick");
            }
        }

        [Fact]
        public void TheBallBouncesOffAWallAndThePaddleWhichStaysOnItsLine()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartLevel(l_runner, 1, 0);
                Ball l_ball = Throw(l_runner);
                Paddle l_paddle = Objects<Paddle>()[0];
                float l_fPaddleY = l_paddle.Position.Y;

                // into the left wall (x 0..16) at mid height
                l_ball.Position = new Vector3(50, 120, 0);
                // Only the direction is set; CurrentSpeed keeps its value. 30 frames is half a
                // second.
                l_ball.BodyComponent.LinearVelocity = new Vector2(-l_ball.CurrentSpeed, 0);
                l_runner.Frames(30);
                Assert.True(l_ball.BodyComponent.LinearVelocity.X > 0, "the ball comes back from the wall");
                Assert.True(l_ball.Position.X > 16, "the ball stays inside the wall");

                // down onto the paddle
                l_ball.Position = l_paddle.Position - new Vector3(0, 30, 0);
                l_ball.BodyComponent.LinearVelocity = new Vector2(0, l_ball.CurrentSpeed);
                l_runner.Frames(20);
                Assert.True(l_ball.BodyComponent.LinearVelocity.Y < 0, "the ball goes back up from the paddle");
                // This is an exact float comparison, so the hit may not move the paddle vertically
                // at all.
                Assert.Equal(l_fPaddleY, l_paddle.Position.Y);

                // just left of the paddle's centre (a falling ball keeps 5 degrees off the vertical, here
                // to the right: it lands 1 px left of the centre): back up to the left
                l_ball.Position = l_paddle.Position - new Vector3(3, 30, 0);
                l_ball.BodyComponent.LinearVelocity = new Vector2(0, l_ball.CurrentSpeed);
                l_runner.Frames(20);
                Assert.True(l_ball.BodyComponent.LinearVelocity.X < 0, "the ball goes back up to the left");
            }
        }

        [Fact]
        public void ThePauseMenuStopsTheLevelAndResumesIt()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartLevel(l_runner, 1, 0);
                Ball l_ball = Throw(l_runner);
                // After the six frames of Press the HUD must already report Paused.
                l_runner.Press(Keys.Escape);
                Assert.True(Scene2d.Active.HUD.Paused);
                Vector3 l_vBall = l_ball.Position;
                l_runner.Frames(10);
                // After 10 paused frames the ball must be at exactly the same position, so the
                // level's update did not run.
                Assert.Equal(l_vBall, l_ball.Position);

                l_runner.Press(Keys.Enter);                 // Resume
                Assert.False(Scene2d.Active.HUD.Paused);
                l_runner.Frames(10);
                // After the same 10 frames unpaused, the ball has moved.
                Assert.NotEqual(l_vBall, l_ball.Position);
            }
        }

        [Fact]
        public void FallingPickupsChangeTheHudAndASpellCostsMagic()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartLevel(l_runner, 1, 0);
                Ball l_ball = Throw(l_runner);
                Paddle l_paddle = Objects<Paddle>()[0];
                WizorbHUD l_hud = (WizorbHUD)Scene2d.Active.HUD;

                // a coin, then a potion, dropped above the paddle as a broken brick drops them
                float l_fCoins = GameInfo.Singleton.Coins;
                // Spawned 30 px above the paddle, so it falls onto it.
                GameObjectSpawner.Spawn(PickupTypes.m_pickupTemplates[(int)PickupTypes.PickupType.Coin], l_paddle.Position - new Vector3(0, 30, 0));
                // Reads the HUD's own counter, not GameInfo, so this checks that the display
                // caught up. The float coin count is truncated to int before adding one.
                l_runner.Until(() => (int)Private.Get(l_hud, "m_iCoins") == (int)l_fCoins + 1, 3f, "the coin in the HUD");

                // Magic starts at 20, so any gain from the potion shows as Magic > 20.
                GameInfo.Singleton.Magic = 20f;
                GameObjectSpawner.Spawn(PickupTypes.m_pickupTemplates[(int)PickupTypes.PickupType.Potion], l_paddle.Position - new Vector3(0, 30, 0));
                l_runner.Until(() => GameInfo.Singleton.Magic > 20f, 3f, "the potion's magic");

                // the ball far from the paddle: J casts a fireball for 10 magic
                l_ball.Position = new Vector3(l_ball.Position.X, 60, 0);
                l_ball.BodyComponent.LinearVelocity = new Vector2(0, -100);
                float l_fMagic = GameInfo.Singleton.Magic;
                l_runner.Press(Keys.J);
                // The cost is checked by exact equality, so exactly 10 is spent during the six
                // frames of Press.
                Assert.Equal(l_fMagic - 10f, GameInfo.Singleton.Magic);
                Assert.NotEmpty(Objects<Syriren.Game.Actor.Projectiles.Projectile>());
            }
        }

        [Fact]
        public void ClearingALevelShowsSuccessAndTheTallyThenLoadsTheNextLevelWithAnAutosave()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartLevel(l_runner, 1, 0);
                Throw(l_runner);
                foreach (Block l_block in Objects<Block>().Where(b => b.NeededForLevelEnd))
                {
                    // A Destroyed message with null sender and data is sent to each block the
                    // level needs cleared.
                    l_block.ProcessMessage(null, (int)MessageType.Destroyed, null);     // as a cannonball does
                }
                l_runner.Until(() => HudState(l_runner) == "StateSuccess", 10f, "success");
                l_runner.Until(() => HudState(l_runner) == "StateCompletion", 15f, "the score tally");
                // The game waits 3 s on the tally before Enter is pressed.
                l_runner.Seconds(3f);
                l_runner.Press(Keys.Enter);
                l_runner.Until(() => GameInfo.Singleton.CurrentLevel == 1 && HudState(l_runner) == "StateIdle", 15f, "the next level");

                // ReadSave opens the file on disk, so the autosave for level 1 has been written by
                // the time the next level is idle.
                Assert.Equal(1, l_runner.ReadSave().m_iCurrentLevel);
            }
        }

        [Fact]
        public void LosingTheLastBallOpensTheGameOverMenuAndContinueRestartsTheLevel()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                // Level index 2 of world 1.
                StartLevel(l_runner, 1, 2);
                Ball l_ball = Throw(l_runner);
                GameInfo.Singleton.Lives = 0;
                l_ball.Position = new Vector3(l_ball.Position.X, 230, 0);
                // With zero lives and the ball at Y 230 falling at 200 px/s, losing this ball is
                // losing the last one.
                l_ball.BodyComponent.LinearVelocity = new Vector2(0, 200);
                l_runner.Until(() => HudState(l_runner) == "StateGameOver", 15f, "the game over menu");

                l_runner.Seconds(2f);
                l_runner.Press(Keys.Enter);                 // Continue (a free one)
                l_runner.Until(() => HudState(l_runner) == "StateIdle", 15f, "the level again");
                Assert.True(GameInfo.Singleton.Lives > 0);
                // The same level index comes back, not level 0.
                Assert.Equal(2, GameInfo.Singleton.CurrentLevel);
            }
        }
    }
}
