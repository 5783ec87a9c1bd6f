/*
 * Retries failed connection actions after growing delays and reports when the connection is lost
 * and restored. Each failing action gets a RetryData entry keyed by the delegate itself, so
 * callers must pass the same instance each time. A coroutine loop started in the constructor
 * checks the entries on every step, advances the delay index and reruns any action whose delay has
 * passed. Completion removes the entry, and once none remain after ConnectionLost,
 * ConnectionRestored fires. ForceRetry reruns all waiting actions at once; the two ForceRetry
 * events mark when some action starts waiting and when none waits any more.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galradex.Networking.Core;
using Galradex.Networking.Error;
using Galradex.Rx;
using UnityEngine;
using UnityEngine.Events;

namespace Galradex.Networking.Retry
{
    public interface IRetryController : ISystem
    {
        event UnityAction ConnectionLost;
        event UnityAction ConnectionRestored;
        event UnityAction ForceRetryBecameUnavailable;
        event UnityAction ForceRetryBecameAvailable;

        void ForceRetry();
        void NotifyConnectionFailure(UnityAction connectAction);
        void NotifyConnectionCompletion(UnityAction connectAction);
    }

    public class DelayedRetryController : IRetryController
    {
        /// <summary>
        /// IsRetrying is true while the action runs and false while it waits for DelayEnd;
        /// DelayIndex selects the wait from m_delays.
        /// </summary>
        private class RetryData
        {
            public int DelayIndex;
            public bool IsRetrying;
            public bool IncreaseDelayOnFailure;
            public float DelayEnd;
        }

        public event UnityAction ConnectionLost;
        public event UnityAction ConnectionRestored;
        public event UnityAction ForceRetryBecameAvailable;
        public event UnityAction ForceRetryBecameUnavailable;

        /// <summary>
        /// Delays are seconds compared against Time.realtimeSinceStartup; with step 2 the third
        /// consecutive failure of an action raises ConnectionLost.
        /// </summary>
        public DelayedRetryController() : this(new[] {1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024} , 2)
        {
            
        }

        private readonly int[] m_delays;
        private readonly int m_stepToRaiseEvent;
        
        private Dictionary<UnityAction, RetryData> m_actionsData = new Dictionary<UnityAction, RetryData>();

        private IDisposable m_loopCancel;
        /// <summary>
        /// Shared by all actions, so ConnectionLost fires at most once until every tracked action
        /// has completed.
        /// </summary>
        private bool m_eventRaised;

        public DelayedRetryController(int[] delays, int stepToRaiseEvent)
        {
            Verify<ArgumentNullException>.IsNotNull(delays, nameof(delays));
            Verify<ArgumentException>.IsTrue(delays.Length > 0, nameof(delays) + " must not be empty");
            for (var i = 0; i < delays.Length; i++)
            {
                var delay = delays[i];
                Verify<ArgumentException>.IsTrue(delay > 0, string.Format("{0}[{1}] must be positive. Value: {2}", nameof(delays), i, delay));
            }

            m_delays = delays;
            m_stepToRaiseEvent = stepToRaiseEvent;
            // The loop runs for the controller's whole life and drives all delayed retries.
            m_loopCancel = ObservableFactory.FromCoroutine<object>(DoRetryLoop).Subscribe();
        }

        ~DelayedRetryController()
        {
            // Disposes the loop subscription when the controller is finalized.
            m_loopCancel.Dispose();
        }

        public void ForceRetry()
        {
            // A copy is walked, because a retried request that completes synchronously removes
            // its entry from m_actionsData.
            foreach (var data in m_actionsData.ToArray())
            {
                if (!data.Value.IsRetrying)
                {
                    // ForceRetry never changes DelayIndex, so an action that was waiting 2 s and
                    // fails again after a forced retry waits 2 s again.
                    data.Value.IncreaseDelayOnFailure = false;
                    data.Value.IsRetrying = true;
                    data.Value.DelayEnd = 0f;
                    data.Key.Invoke();
                }
            }

            // Raised even when no action was waiting.
            ForceRetryBecameUnavailable?.Invoke();
        }
        
        public void NotifyConnectionCompletion(UnityAction connectAction)
        {
            // Removing an untracked action does nothing, and ConnectionRestored needs both an
            // empty dictionary and an earlier ConnectionLost.
            m_actionsData.Remove(connectAction);
            if (m_actionsData.Count == 0 && m_eventRaised)
            {
                ConnectionRestored?.Invoke();
                m_eventRaised = false;
            }
        }

        public void NotifyConnectionFailure(UnityAction connectAction)
        {
            if (!m_actionsData.TryGetValue(connectAction, out var data))
            {
                // A first failure starts at index 0 with IsRetrying true, so the AnyActionInDelay
                // check below does not count this action.
                data = new RetryData {DelayIndex = 0, IsRetrying = true};
                m_actionsData[connectAction] = data;
            }
            else if (data.DelayIndex == m_stepToRaiseEvent && !m_eventRaised)
            {
                // With the defaults, failure 1 waits 1 s at index 0, the loop raises the index to
                // 1 and retries, failure 2 waits 2 s, the loop raises it to 2, and failure 3 finds
                // index 2 equal to m_stepToRaiseEvent, raises the event and waits 4 s.
                ConnectionLost?.Invoke();
                m_eventRaised = true;
            }

            // Taken before this action is marked as waiting, so the check below detects the change
            // from nothing waiting to something waiting.
            bool anyInDelay = AnyActionInDelay();
            
            data.IsRetrying = false;
            data.IncreaseDelayOnFailure = true;
            data.DelayEnd = Time.realtimeSinceStartup + m_delays[data.DelayIndex];
            
            if (!anyInDelay)
            {
                ForceRetryBecameAvailable?.Invoke();
            }
        }

        private IEnumerator DoRetryLoop(IObserver<object> observer)
        {
            while (true)
            {
                // Waits one coroutine step before each pass, so a due retry runs on the next step
                // rather than inside the failure call.
                yield return null;
                
                var anyInDelay = AnyActionInDelay();
                var time = Time.realtimeSinceStartup;

                // A copy is walked because an invoked action can fail or complete synchronously
                // and change the dictionary.
                foreach (var data in m_actionsData.ToArray())
                {
                    var action = data.Key;
                    var retryData = data.Value;
                    if (retryData.IsRetrying || time < retryData.DelayEnd)
                    {
                        continue;
                    }

                    if (retryData.IncreaseDelayOnFailure)
                    {
                        // The index grows at retry time and stops at the last entry; with the
                        // defaults it caps at index 10, a 1024 s wait.
                        retryData.DelayIndex = Mathf.Min(retryData.DelayIndex + 1, m_delays.Length - 1);
                    }

                    retryData.IsRetrying = true;
                    action.Invoke();
                }
                
                // Comparing waiting states before and after the pass raises
                // ForceRetryBecameUnavailable only when the last waiting action was just retried.
                if (anyInDelay)
                {
                    if (!AnyActionInDelay())
                    {
                        ForceRetryBecameUnavailable?.Invoke();
                    }
                }
            }
            // ReSharper disable once IteratorNeverReturns
        }

        /// <summary>
        /// True when some entry is waiting for its delay; an empty dictionary gives false.
        /// </summary>
        private bool AnyActionInDelay()
        {
            foreach (var data in m_actionsData)
            {
                if (!data.Value.IsRetrying)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
