using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
namespace Syriren.System.FSM
{
    public class FSM
    {
        public enum StateStep
        {
            ENTER = 0, TICK = 1, EXIT = 2,
            // VARIANT spellings used by individual files (same three steps)
            Enter = 0, Init = 0, INIT = 0, INITIALIZE = 0, Start = 0, Begin = 0, STEP_ENTRY = 0, ON_ENTER = 0, STATE_ENTER = 0,
            Tick = 1, Update = 1, UPDATE = 1, PROCESS = 1, Run = 1, Running = 1, Execute = 1, STAY = 1, STEP_TICK = 1, ON_UPDATE = 1, STATE_STEP = 1,
            Exit = 2, End = 2, Leave = 2, Release = 2, TERMINATE = 2, UNINIT = 2, UnInit = 2, ON_EXIT = 2, STATE_EXIT = 2,
        }
        public delegate void State(StateStep i_stateStep, GameTime i_gameTime);
        public bool ChangedState { get { return false; } }
        public void Init() { }
        public void Tick(GameTime i_gameTime) { }
        public void Uninit() { }
        public void UpdateState() { }
        public void SetState(State i_state) { }
        public void ChangeState(State i_state) { }
    }
}
