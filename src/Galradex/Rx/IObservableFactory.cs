/*
 * Declares the reactive operations an implementation supplies: creating, filtering and projecting
 * observables, subscribing, and bridging UnityEvents and coroutines; the static Rx helpers route
 * their calls through one registered instance.
 */
using System;
using System.Collections;
using UnityEngine.Events;






namespace Galradex.Rx
{
    public interface IObservableFactory
    {
        IDisposable EmptyDisposable();
        IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe);
        IObservable<T> FromEvent<T>(UnityEvent<T> eventSource, Func<T, bool> pred);
        IObservable<TR> Select<T, TR>(IObservable<T> source, Func<T, TR> selector);
        IObservable<T> Where<T>(IObservable<T> observable, Func<T, bool> pred);
        IDisposable Subscribe<T>(IObservable<T> observable);
        /// <summary>
        /// The shorter extension Subscribe overloads all end here, with no-op delegates in the
        /// slots they leave out.
        /// </summary>
        IDisposable Subscribe<T>(IObservable<T> observable, Action<T> onNext, Action<Exception> onError, Action onCompleted);
        IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine);
    }
}
