/*
 * Holds chains of steps, advances each chain by one Execute call per Run, then drops finished
 * chains. New steps are appended to the most recently scheduled step unless told otherwise. Once
 * that step is done, the next Schedule starts a new chain.
 */
using System;
using System.Collections.Generic;

namespace Galradex.Actions
{
    public class InterActionScheduler : ISystem
    {
        private static InterActionScheduler _instance;

        private List<InterAction> m_actionsToRun = new List<InterAction>();
        private InterAction m_latestAction;

        public InterAction Schedule(Func<bool> logic, Func<bool> canExecuteLogic = null, Func<bool> canCompleteLogic = null, bool appendToLatestAction = true)
        {
            var action = new InterAction(logic, canExecuteLogic, canCompleteLogic);
            return Schedule(action, appendToLatestAction);
        }

        public InterAction Schedule(InterAction action, bool appendToLatestAction = true)
        {
            // Example: Schedule(A) then Schedule(B) gives one list entry A with A.Next = B, so B
            // waits until A completes.
            if (appendToLatestAction && m_latestAction != null)
            {
                m_latestAction.Then(action);
            }
            else
            {
                m_actionsToRun.Add(action);
            }

            m_latestAction = action;

            return action;
        }

        public void Run()
        {
            if (m_actionsToRun.Count > 0)
            {
                ProcessActions();
                RemoveCompletedActions();
            }
        }

        public void RemoveCompletedActions()
        {
            // Decrementing i after RemoveAt keeps the entry that shifts into slot i from being
            // skipped.
            for (int i = 0; i < m_actionsToRun.Count; i++)
            {
                var action = m_actionsToRun[i];
                if (action.IsComplete)
                {
                    m_actionsToRun.RemoveAt(i);
                    i--;
                }

                // Walks each chain, even one just removed, and forgets the latest step once it is
                // done so it is not appended to.
                while (action != null)
                {
                    if (action.IsCurrentComplete && action == m_latestAction)
                    {
                        m_latestAction = null;
                        break;
                    }

                    action = action.Next;
                }
            }
        }

        public void ProcessActions()
        {
            for (int i = 0; i < m_actionsToRun.Count; i++)
            {
                m_actionsToRun[i].Execute();
            }
        }
    }
}
