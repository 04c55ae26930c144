using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Syriren.Engine;
using Syriren.Engine.Scene;
using Syriren.Game;
using Syriren.Game.Actor;
using Syriren.Game.Actor.Objects;
using Syriren.Game.Data;
using Syriren.System.FSM;
using Xunit;

namespace Syriren.Tests
{
    public class LevelTests
    {
        public static string StateOf(object i_object)
        {
            FSM.State l_state = (FSM.State)Private.Get(Private.Get(i_object, "m_fsm"), "m_currentState");
            return l_state == null ? "" : l_state.Method.Name;
        }

        public static string HudState(GameRunner i_runner)
        {
            Scene2d l_scene = i_runner.ActiveContext as Scene2d;
            return l_scene != null && l_scene.HUD != null ? StateOf(l_scene.HUD) : "";
        }

        public static List<T> Objects<T>() where T : GameObject2d
        {
            return Scene2d.Active.GameObject2dList.Select(d => d.m_gameObject).OfType<T>().Where(o => o.Active).ToList();
        }

        /// <summary>A new quest on Normal, then the given level of a world, as LevelInfoData goes to it.</summary>
        public static void StartLevel(GameRunner i_runner, int i_iWorld, int i_iLevel)
        {
            MainMenuTests.PressStart(i_runner);
            GameInfo.Singleton.Save.Reset();
            GameInfo.Singleton.Save.m_difficulty = (int)GameInfo.DifficultyLevels.Normal;
            GameInfo.Singleton.ResetLives();
            GameInfo.Singleton.OnIntroLevel = false;
            GameInfo.Singleton.CurrentWorld = i_iWorld;
            LevelInfoData.GotoLevel(true);
            GameInfo.Singleton.CurrentLevel = i_iLevel;
            i_runner.Until(() => HudState(i_runner) == "StateIdle", 15f, "the level to start");
        }

        /// <summary>Throws the ball from the paddle with J and returns it.</summary>
        public static Ball Throw(GameRunner i_runner)
        {
            i_runner.Until(() => Objects<Paddle>().Count > 0 && StateOf(Objects<Paddle>()[0]) == "StateThrowBall", 10f, "the paddle to hold the ball");
            i_runner.Press(Keys.J);
            Ball l_ball = Objects<Ball>()[0];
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
                Block l_block = Objects<Block>().Where(b => b.Breakable && b.MaxHP == 1).OrderByDescending(b => b.Position.Y).First();

                // straight up at the brick from 40 px below it, at the ball's top speed
                l_ball.CurrentSpeed = l_ball.GetMaxSpeed();
                l_ball.Position = l_block.Position + new Vector3(0, 40, 0);
                l_ball.BodyComponent.LinearVelocity = new Vector2(0, -l_ball.GetMaxSpeed());
                l_runner.Frames(20);

                Assert.True(l_block.HP <= 0 || !l_block.Active);
                Assert.True(l_ball.BodyComponent.LinearVelocity.Y > 0, "the ball comes back down");
                Assert.True(l_ball.Position.Y > l_block.Position.Y, "the ball did not pass through the brick");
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
                    l_block.ProcessMessage(null, (int)MessageType.Destroyed, null);     // as a cannonball does
                }
                l_runner.Until(() => HudState(l_runner) == "StateSuccess", 10f, "success");
                l_runner.Until(() => HudState(l_runner) == "StateCompletion", 15f, "the score tally");
                l_runner.Seconds(3f);
                l_runner.Press(Keys.Enter);
                l_runner.Until(() => GameInfo.Singleton.CurrentLevel == 1 && HudState(l_runner) == "StateIdle", 15f, "the next level");

                SaveGame l_save = new SaveGame();
                using (BinaryReader l_reader = new BinaryReader(File.OpenRead(l_runner.SavePath)))
                {
                    l_save.Read(l_reader);
                }
                Assert.Equal(1, l_save.m_iCurrentLevel);
            }
        }

        [Fact]
        public void LosingTheLastBallOpensTheGameOverMenuAndContinueRestartsTheLevel()
        {
            using (GameRunner l_runner = new GameRunner())
            {
                StartLevel(l_runner, 1, 2);
                Ball l_ball = Throw(l_runner);
                GameInfo.Singleton.Lives = 0;
                l_ball.Position = new Vector3(l_ball.Position.X, 230, 0);
                l_ball.BodyComponent.LinearVelocity = new Vector2(0, 200);
                l_runner.Until(() => HudState(l_runner) == "StateGameOver", 15f, "the game over menu");

                l_runner.Seconds(2f);
                l_runner.Press(Keys.Enter);                 // Continue (a free one)
                l_runner.Until(() => HudState(l_runner) == "StateIdle", 15f, "the level again");
                Assert.True(GameInfo.Singleton.Lives > 0);
                Assert.Equal(2, GameInfo.Singleton.CurrentLevel);
            }
        }
    }
}
