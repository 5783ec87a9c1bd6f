// Stand-in for UniRx: only the members the parts call, handing on to System.Reactive.
// FromCoroutine runs the coroutine on the engine's frames, on a dispatcher object as UniRx does.
using System;
using System.Collections;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;
    }

    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        public static IObservable<T> FromEvent<T>(Action<Action<T>> addHandler, Action<Action<T>> removeHandler) => Rx.FromEvent(addHandler, removeHandler);

        /// <summary>
        /// Select and Where take the source as an ordinary argument, not as extension methods as in
        /// UniRx, so they are called as Observable.Select(source, selector).
        /// </summary>
        public static IObservable<TR> Select<T, TR>(IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);

        public static IObservable<T> Where<T>(IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        /// <summary>Each subscription starts the coroutine on the dispatcher; disposing stops it.</summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return Rx.Create<T>(observer =>
            {
                var cancel = new System.Reactive.Disposables.BooleanDisposable();
                MainThreadDispatcher.Instance.StartCoroutine(Run(coroutine(observer), observer, cancel));
                return cancel;
            });
        }

        static IEnumerator Run<T>(IEnumerator routine, IObserver<T> observer, System.Reactive.Disposables.BooleanDisposable cancel)
        {
            while (!cancel.IsDisposed)
            {
                bool next;
                try { next = routine.MoveNext(); }
                catch (Exception e) { observer.OnError(e); yield break; }
                if (!next) yield break;
                yield return routine.Current;
            }
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => Subscribe(source, _ => { }, e => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw(), () => { });

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
            => System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
    }

    /// <summary>The object whose frames run the coroutines (DontDestroyOnLoad).</summary>
    public class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher s_instance;

        public static MainThreadDispatcher Instance
        {
            get
            {
                if (!s_instance)
                {
                    s_instance = new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
                    DontDestroyOnLoad(s_instance.gameObject);
                }
                return s_instance;
            }
        }
    }
}
