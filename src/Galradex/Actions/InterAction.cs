/*
 * Runs a callback as one step of a chain. Each step waits for its can-execute check, runs the
 * callback once, then waits for its can-complete check before counting itself done. Only after
 * that do later Execute calls pass to the next step.
 */
using System;

namespace Galradex.Actions
{
    public class InterAction
    {
        private Func<bool> m_actionToRun;
        private Func<bool> m_canRunAction;
        private Func<bool> m_canCompleteAction;
        private InterAction m_next;
        private RunningType m_runningType;

        /// <summary>
        /// Stops the callback from running again while the step waits for CanComplete to become
        /// true.
        /// </summary>
        private bool m_executed;

        /// <summary>
        /// Set to 1 in the constructor; the step counts as done at 0.
        /// </summary>
        private int m_executeCount;

        private Guid m_Id;

        public InterAction Next => m_next;

        public bool IsComplete => (m_next?.IsComplete ?? true) && (m_executeCount == 0);
        public bool IsCurrentComplete => m_executeCount == 0;

        /// <summary>
        /// A null check delegate counts as passing, here and in CanComplete.
        /// </summary>
        public bool CanExecute => m_canRunAction?.Invoke() ?? true;

        public bool CanComplete => m_canCompleteAction?.Invoke() ?? true;

        private InterAction()
        {
            m_Id = Guid.NewGuid();
            m_runningType = RunningType.Single;
        }

        public InterAction(Func<bool> logic, Func<bool> canExecuteLogic, Func<bool> canCompleteLogic)
            : this()
        {
            m_actionToRun = logic;
            m_canRunAction = canExecuteLogic;
            m_canCompleteAction = canCompleteLogic;

            if (m_runningType == RunningType.Single)
            {
                m_executeCount = 1;
            }
        }

        /// <summary>
        /// Replaces any existing link and returns the given action, so a.Then(b).Then(c) builds a
        /// three-step chain.
        /// </summary>
        public InterAction Then(InterAction action)
        {
            m_next = action;
            return action;
        }

        internal void Execute()
        {
            if (!IsCurrentComplete)
            {
                if (CanExecute)
                {
                    if (!m_executed)
                    {
                        m_actionToRun?.Invoke();
                        m_executed = true;
                    }

                    if (CanComplete)
                    {
                        m_executeCount--;
                        m_executed = false;
                    }
                    
                }
            }
            else
            {
                m_next?.Execute();
            }
        }

        private enum RunningType
        {
            Single,
            Count,
            Time,
            Condition
        }
    }
}
