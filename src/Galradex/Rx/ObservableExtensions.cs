/*
 * Adds fluent operators and Subscribe overloads to IObservable<T>, each forwarding to
 * ObservableFactory.Instance, which must be set through ObservableFactory.Init first or the call
 * throws NullReferenceException. Overloads that take fewer callbacks fill the missing ones with
 * shared no-op delegates and call the four-callback factory method.
 */
using System;




namespace Galradex.Rx
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Static fields exist once per closed type T, so every subscription of that type shares
        /// the same no-op delegates instead of allocating new lambdas.
        /// </summary>
        private class Empty<T>
        {
            public static Action<T>         OnNext      = _ => { };
            public static Action            OnCompleted = () => { };
            public static Action<Exception> OnError     = _ => { };
        }

        public static IObservable<TR> Select<T, TR>(
            this IObservable<T> source,
            Func<T, TR>         selector)
        {
            return ObservableFactory.Instance.Select(source, selector);
        }

        public static IObservable<T> Where<T>(this IObservable<T> observable, Func<T, bool> pred)
        {
            return ObservableFactory.Instance.Where(observable, pred);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> observable)
        {
            return ObservableFactory.Instance.Subscribe(observable);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action<T> onNext)
        {
            return ObservableFactory.Instance.Subscribe(
                observable,
                onNext,
                Empty<T>.OnError,
                Empty<T>.OnCompleted);
        }

        /// <summary>
        /// A parameterless lambda binds here as the completion handler, while a one-parameter
        /// lambda picks the onNext overload above.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action onCompleted)
        {
            return ObservableFactory.Instance.Subscribe(
                observable,
                Empty<T>.OnNext,
                Empty<T>.OnError,
                onCompleted);
        }

        /// <summary>
        /// The parameters take completion first, but the factory expects onError before
        /// onCompleted, so the call swaps their order.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action onCompleted, Action<Exception> onError)
        {
            return ObservableFactory.Instance.Subscribe(
                observable,
                Empty<T>.OnNext,
                onError,
                onCompleted);
        }

        /// <summary>
        /// Values and errors are handled; completion goes to the no-op.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action<T> onNext, Action<Exception> onError)
        {
            return ObservableFactory.Instance.Subscribe(
                observable,
                onNext,
                onError,
                Empty<T>.OnCompleted);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> observable, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            return ObservableFactory.Instance.Subscribe(
                observable,
                onNext,
                onError,
                onCompleted);
        }
    }
}
