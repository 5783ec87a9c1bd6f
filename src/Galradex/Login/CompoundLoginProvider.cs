using System;
using Galradex.Networking.Core;
using Galradex.Rx;

namespace Galradex.Login
{
    /// <summary>
    /// Login provider that consists of a number of consecutive login steps.
    /// </summary>
    public class CompoundLoginProvider : ILoginProvider
    {
        /// <summary>
        /// Creates a new login provider from a number of steps.
        /// </summary>
        /// <param name="loginSteps">A set of steps used for login.</param>
        public CompoundLoginProvider(params ILoginStep[] loginSteps)
        {
            // Rejects null, empty and null-entry arrays up front so the step chain never meets a
            // missing step.
            Verify<ArgumentNullException>.IsNotNull(loginSteps, nameof(loginSteps));
            Verify<ArgumentException>.IsTrue(loginSteps.Length > 0, $"{nameof(loginSteps)} must have at least one element");
            for (int i = 0; i < loginSteps.Length; ++i)
            {
                Verify<ArgumentException>.IsNotNull(loginSteps[i], $"{nameof(loginSteps)}[{i}] is NULL");
            }

            m_loginSteps = loginSteps;
        }

        #region Implementation of ILoginProvider

        /// <summary>
        /// Each call returns a new observable sharing the same step instances, so two concurrent
        /// logins from one provider re-initialise the same steps.
        /// </summary>
        public IObservable<ILoginStepResult> Login(ILoginStepInput loginData)
        {
            return new LoginObservable(loginData, m_loginSteps);
        }

        #endregion

        /// <summary>
        /// An observable that consists of a set of login steps to execute.
        /// </summary>
        public class LoginObservable : IObservable<ILoginStepResult>
        {
            /// <summary>
            /// Creates a new observable from a number of login steps.
            /// </summary>
            /// <param name="loginData">The data to provide to the first login step.</param>
            /// <param name="loginSteps">The steps to execute to login.</param>
            public LoginObservable(ILoginStepInput loginData, params ILoginStep[] loginSteps)
            {
                m_steps = loginSteps;
                m_loginData = loginData;
                m_stepIndex = 0;
            }

            #region Implementation of IObservable<out ILoginStepResult>

            /// <inheritdoc cref="IObservable{T}"/>
            public IDisposable Subscribe(IObserver<ILoginStepResult> observer)
            {
                Verify<ArgumentNullException>.IsNotNull(observer, nameof(observer));

                // Only one observer is kept; a second Subscribe replaces the first and restarts
                // from step zero.
                m_observer = observer;
                m_stepIndex = 0;
                DoStep(m_loginData);
                return new PassingDisposable(this);
            }

            #endregion

            #region Privates

            /// <summary>
            /// Runs next login step.
            /// </summary>
            /// <param name="stepInput">Login step data.</param>
            void DoStep(IRequestInput stepInput)
            {
                var step = m_steps[m_stepIndex];
                step.Init(stepInput);
                // The handle is replaced on every step, so disposing cancels only the step
                // currently running; earlier steps have already finished.
                CurrCancellation = step.Subscribe(DoNextStepOrFinish, HandleError);
            }

            /// <summary>
            /// The first error ends the chain: no later step starts and OnCompleted is not sent.
            /// </summary>
            void HandleError(Exception error)
            {
                m_observer.OnError(error);
            }

            /// <summary>
            /// Runs the next login step or finishes sequence if no more steps.
            /// </summary>
            void DoNextStepOrFinish(ILoginStepResult stepResult)
            {
                // Intermediate results are not published; each one only becomes the next step's
                // input. With three steps, the observer sees the third result only.
                ++m_stepIndex;
                if (m_stepIndex == m_steps.Length)
                {
                    // The final result is emitted exactly once, before completion.
                    m_observer.OnNext(stepResult);
                    m_observer.OnCompleted();
                    return;
                }

                DoStep(stepResult);
            }

            IDisposable CurrCancellation { get; set; }

            /// <summary>
            /// Passes Dispose() to current login step.
            /// </summary>
            class PassingDisposable : IDisposable
            {
                public PassingDisposable(LoginObservable parent)
                {
                    m_parent = parent;
                }

                #region Implementation of IDisposable

                /// <inheritdoc cref="IDisposable"/>
                public void Dispose()
                {
                    // Throws if Subscribe never assigned a handle, which cannot happen when
                    // Subscribe returned normally.
                    m_parent.CurrCancellation.Dispose();
                }

                #endregion

                readonly LoginObservable m_parent;
            }

            readonly ILoginStep[] m_steps;
            readonly ILoginStepInput m_loginData;


            IObserver<ILoginStepResult> m_observer;
            int m_stepIndex;

            #endregion
        }

        readonly ILoginStep[] m_loginSteps;
    }
}
