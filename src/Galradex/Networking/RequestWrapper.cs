/*
 * Decorates a request with UI blocking and default error reporting. Subscribe blocks the UI if
 * asked, subscribes to the wrapped request, and on error or completion unblocks before telling the
 * caller; errors are also logged and sent to the error notifier. The block provider and notifier
 * are resolved on each use and skipped when not registered. Because RequestBase does not pass on a
 * ConnectionException, the block stays in place while such a request retries.
 */
using Galradex.Networking.Core;
using Galradex.Networking.Error;
using Galradex.Rx;
using UnityEngine;
using System;

namespace Galradex.Networking
{
    public class RequestWrapper<T> : IRequestBase<T> where T : IRequestResult
    {
        private readonly IRequestBase<T> m_request;

        public RequestWrapper(IRequestBase<T> request, bool blockUI = true, bool useFade = true, bool useDefaultErrorHandling = true)
        {
            Verify<ArgumentNullException>.IsNotNull(request, "request");
            m_request = request;
            BlockUI = blockUI;
            UseFade = useFade;
            UseDefaultErrorHandling = useDefaultErrorHandling;            
        }

        /// <summary>
        /// Returns the wrapper rather than the inner request's result, so chained calls keep the
        /// blocking and error handling.
        /// </summary>
        public IRequestBase<T> Init(IRequestInput input)
        {
            m_request.Init(input);
            return this;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // Captured so the unblock matches the block even if BlockUI changes while the request
            // runs; UseFade is read again at unblock time.
            var block = BlockUI;
            if (block)
            {
                DependencyManager.Instance.Resolve<IBlockUIProvider>()?.Block(UseFade);
            }
            m_request.Subscribe(observer.OnNext,
                error =>
                {
                    if (block)
                    {
                        DependencyManager.Instance.Resolve<IBlockUIProvider>()?.Unblock(UseFade);
                    }

                    if (UseDefaultErrorHandling && (error as GameLogicException)?.MultiSessionDetected != true)
                    {
                        Debug.LogException(error);
                    }
                    observer.OnError(error);
                    
                    // Runs even with default handling off and uses the exception's Message, so a
                    // GameLogicException shows its formatted text.
                    DependencyManager.Instance.Resolve<IErrorNotifier>()?.Notify(error.Message);
                },
                () =>
                {
                    if (block)
                    {
                        DependencyManager.Instance.Resolve<IBlockUIProvider>()?.Unblock(UseFade);
                    }

                    observer.OnCompleted();
                });
            return ObservableFactory.Instance.EmptyDisposable();
        }

        public bool BlockUI { get; set; }
        public bool UseFade { get; set; }
        public bool UseDefaultErrorHandling { get; set; }
    }
}
