/*
 * Keeps the one IObservableFactory that static Rx helpers forward to, with FromCoroutine as a
 * static shortcut.
 */
namespace Galradex.Rx
{
    using System;
    using System.Collections;

    public sealed class ObservableFactory
    {
        public static IObservableFactory Instance { get; private set; }

        public static void Init(IObservableFactory implementation)
        {
            // Once a non-null implementation is set, later calls leave it unchanged.
            Instance = Instance ?? implementation;
        }

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return Instance.FromCoroutine(coroutine);
        }
    }
}
