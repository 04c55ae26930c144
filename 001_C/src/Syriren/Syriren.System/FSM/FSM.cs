using Microsoft.Xna.Framework;

namespace Syriren.System.FSM
{
    /// <summary>
    /// Finite state machine: a state is a method called with Enter when it becomes current,
    /// Update on every Tick while current, and Exit when it is left.
    /// SetState switches at once; ChangeState is deferred to the next Tick (or UpdateState),
    /// so it is safe to call from inside a state.
    /// </summary>
    public class FSM
    {
        /// <summary>
        /// The three steps of a state.
        /// </summary>
        public enum StateStep
        {
            Enter = 0,
            Update = 1,
            Exit = 2,
        }

        public delegate void State(StateStep i_stateStep, GameTime i_gameTime);

        /// <summary>
        /// Zero elapsed time passed to steps not driven by Tick (SetState, UpdateState, Uninit), so
        /// a state that counts down with ElapsedGameTime moves by 0 there.
        /// </summary>
        private static readonly GameTime FSM_ZERO_TIME = new GameTime();

        private State m_currentState;
        private State m_pendingState;
        private bool m_bChangePending;

        /// <summary>
        /// True from a ChangeState until the change is applied (next Tick or UpdateState).
        /// </summary>
        public bool ChangedState
        {
            get { return m_bChangePending; }
        }

        /// <summary>
        /// Nothing to prepare: the machine starts with no state (Uninit leaves it so too); a ChangeState
        /// asked before Init, e.g. by a property set while loading, is kept.
        /// </summary>
        public void Init()
        {
        }

        public void Uninit()
        {
            // Fields are cleared before Exit runs, so a ChangeState made by that Exit stays
            // pending and a nested Uninit finds no state to exit twice.
            State state = m_currentState;
            m_currentState = null;
            m_pendingState = null;
            m_bChangePending = false;

            if (state != null)
            {
                state(StateStep.Exit, FSM_ZERO_TIME);
            }
        }

        /// <summary>
        /// Leaves the current state and enters i_state right away; a pending ChangeState is dropped.
        /// </summary>
        public void SetState(State i_state)
        {
            // Only a change asked before this call is dropped; a ChangeState made by the Exit or
            // Enter inside Switch stays pending.
            m_pendingState = null;
            m_bChangePending = false;
            Switch(i_state, FSM_ZERO_TIME);
        }

        /// <summary>
        /// Asks for i_state; the switch is done by the next Tick or UpdateState.
        /// </summary>
        public void ChangeState(State i_state)
        {
            // A null state is a valid request: the next Tick exits the current state and leaves
            // the machine with none.
            m_pendingState = i_state;
            m_bChangePending = true;
        }

        /// <summary>
        /// Applies a pending ChangeState now.
        /// </summary>
        public void UpdateState()
        {
            ApplyPendingState(FSM_ZERO_TIME);
        }

        public void Tick(GameTime i_gameTime)
        {
            ApplyPendingState(i_gameTime);

            if (m_currentState != null)
            {
                // Runs after the pending switch, so a newly entered state gets Enter and Update in
                // the same Tick.
                m_currentState(StateStep.Update, i_gameTime);
            }
        }

        private void ApplyPendingState(GameTime i_gameTime)
        {
            // a ChangeState made by the Exit or Enter below waits for the next Tick
            if (m_bChangePending)
            {
                State next = m_pendingState;
                m_pendingState = null;
                m_bChangePending = false;
                Switch(next, i_gameTime);
            }
        }

        private void Switch(State i_next, GameTime i_gameTime)
        {
            State previous = m_currentState;
            // Cleared before Exit so a SetState made by that Exit does not exit this state again;
            // that state then wins over i_next.
            m_currentState = null;

            if (previous != null)
            {
                previous(StateStep.Exit, i_gameTime);
            }

            // the Exit may have set another state already
            if (m_currentState != null)
            {
                return;
            }

            m_currentState = i_next;

            if (i_next != null)
            {
                i_next(StateStep.Enter, i_gameTime);
            }
        }
    }
}
