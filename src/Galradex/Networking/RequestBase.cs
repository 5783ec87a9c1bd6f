/*
 * Base for requests that expose their results as an observable and retry themselves on connection
 * errors. Subscribe stores the caller as the inner observer of one shared Observer, builds an
 * Action that runs the subclass's SubscribeCore with that Observer and a cancellation token, and
 * runs it at once. The Observer passes each result to the shared result service, then the optional
 * specific processor, then the caller. A ConnectionException is not passed on; instead the Action
 * is handed to the retry controller, which reruns it later, and completion removes it there.
 */
using System;
using System.Threading;
using Galradex.Networking.Core;
using Galradex.Networking.Error;
using Galradex.Rx;
using UnityEngine;
using UnityEngine.Events;

namespace Galradex.Networking
{
    public abstract class RequestBase<T> : IRequestBase<T> where T : IRequestResult
    {
        /// <summary>
        /// Disposing cancels the one token that every run of SubscribeCore receives, including the
        /// retries, since each retry reuses the same token.
        /// </summary>
        private class Cancellable : IDisposable
        {
            private readonly CancellationTokenSource m_tokenSource;

            public Cancellable()
            {
                m_tokenSource = new CancellationTokenSource();
            }

            public void Dispose()
            {
                m_tokenSource.Cancel();
            }

            public CancellationToken Token
            {
                get { return m_tokenSource.Token; }
            }
        }

        private class Observer : IObserver<T>
        {
            private readonly RequestBase<T> m_parent;

            public Observer(RequestBase<T> parent)
            {
                m_parent = parent;
            }

            public void OnCompleted()
            {
                Inner.OnCompleted();
                // Clearing Inner is what lets the next Subscribe pass the one-at-a-time check.
                Inner = null;
                
                // Removes this subscription's retry entry, which may let the controller raise
                // ConnectionRestored.
                m_parent.m_retryController.NotifyConnectionCompletion(m_parent.Action);
            }

            public void OnError(Exception error)
            {
                if (error is ConnectionException)
                {
                    // The subscriber hears nothing here; the controller later invokes Action,
                    // which reruns SubscribeCore with this same Observer and token.
                    m_parent.m_retryController.NotifyConnectionFailure(m_parent.Action);
                    return;
                }
                
                if (error is OperationCanceledException)
                {
                    // Cancellation reaches the subscriber as completion, not as an error.
                    OnCompleted();
                    return; //Canceled request is normal situation
                }

                if ((error as GameLogicException)?.MultiSessionDetected == true)
                {
                    Debug.Log(string.Format("[{0}] MS Detected {1}", Time.realtimeSinceStartup, m_parent.GetType().Name));
                    // Multi-session errors are still forwarded to the subscriber after the
                    // controller is told.
                    DependencyManager.Instance.Resolve<IMultiSessionController>().NotifyError();
                }

                Inner.OnError(error);
            }

            public void OnNext(T value)
            {
                // Order matters: shared processing, then the optional specific processor, then the
                // subscriber, so the subscriber sees a result only after both have handled it.
                m_parent.m_processResultService.Process(value);
                m_parent.m_specificProcessor?.Process(value);
                Inner.OnNext(value);
            }

            public IObserver<T> Inner { get; set; }
        }

        private readonly IProcessResultService m_processResultService;
        private readonly IResultProcessor m_specificProcessor;
        private readonly Retry.IRetryController m_retryController;
        
        private readonly Observer m_observer;

        protected RequestBase(IResultProcessor resultProcessorSpecific)
        {
            m_observer = new Observer(this);
            m_specificProcessor = resultProcessorSpecific;
            m_retryController = DependencyManager.Instance.Resolve<Retry.IRetryController>();
            m_processResultService = DependencyManager.Instance.Resolve<IProcessResultService>();
        }

        public virtual IRequestBase<T> Init(IRequestInput input)
        {
            return null;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            Verify<ArgumentNullException>.IsNotNull(observer, "observer");
            // Inner stays set from Subscribe until completion, so a second Subscribe in between
            // throws.
            Verify<InvalidOperationException>.IsTrue(m_observer.Inner == null, "Only one " + GetType().Name + " can be running at a time.");
            var cancellation = new Cancellable();
            m_observer.Inner = observer;
            // The delegate is kept because the retry controller keys its entries by this exact
            // instance; each Subscribe creates a new one.
            Action = () => SubscribeCore(m_observer, cancellation.Token);
            Action();
            return cancellation;
        }

        private UnityAction Action { get; set; }

        protected abstract void SubscribeCore(IObserver<T> observer, CancellationToken cancelToken);
    }
}
