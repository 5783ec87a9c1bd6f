/*
 * Adapts the Galradex.Rx factory contract to UniRx, so callers can create, filter, map and
 * subscribe to observables without referencing UniRx directly. Each method forwards to the
 * matching UniRx call. FromEvent also turns a UnityEvent into a stream and can filter it. The
 * class holds no state, so one instance can be shared.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Galradex.Rx;
using UniRx;
using Object = UnityEngine.Object;


namespace Galradex.UniRx
{
    public class UniRxObservableFactory : IObservableFactory
    {
        public IDisposable EmptyDisposable()
        {
            // The global:: prefix stops UniRx from resolving to the enclosing Galradex.UniRx
            // namespace.
            return global::UniRx.Disposable.Empty;
        }


        public IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return global::UniRx.Observable.Create(subscribe);
        }


        public IObservable<T> FromEvent<T>(UnityEvent<T> eventSource, Func<T, bool> pred)
        {
            Verify<ArgumentNullException>.IsNotNull(eventSource, nameof(eventSource));

            // A listener is added only when the observable is subscribed and removed when that
            // subscription is disposed, so each subscription adds its own listener to the
            // UnityEvent.
            var observable = global::UniRx.Observable.FromEvent<T>(
                h => eventSource.AddListener(h.Invoke),
                h => eventSource.RemoveListener(h.Invoke));
            // A null predicate leaves the stream unfiltered, passing every event value through.
            if (pred != null)
                observable = observable.Where(pred);

            return observable;
        }


        public IObservable<TR> Select<T, TR>(IObservable<T> source, Func<T, TR> selector)
        {
            return global::UniRx.Observable.Select(source, selector);
        }


        public IObservable<T> Where<T>(IObservable<T> observable, Func<T, bool> pred)
        {
            return global::UniRx.Observable.Where(observable, pred);
        }


        public IDisposable Subscribe<T>(IObservable<T> observable)
        {
            return global::UniRx.ObservableExtensions.Subscribe(observable);
        }


        public IDisposable Subscribe<T>(IObservable<T> observable, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return global::UniRx.ObservableExtensions.Subscribe(observable, onNext, onError, onCompleted);
        }


        public IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return global::UniRx.Observable.FromCoroutine(coroutine);
        }
    }
}
