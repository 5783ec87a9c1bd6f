/*
 * Checks a condition and, if it fails, throws an exception of the generic type T created with the
 * message. Each public method wraps its test in a lambda and hands it to Validate, which decides
 * what to do from T. If T is Assertion, it runs the supplied action instead of the test. If T is
 * an Exception type, a failure builds and throws it. For any other T, a failure is ignored.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

public static class Verify<T>
{
    public static void IsTrue(bool value, string msg = null, [CallerFilePath] string sourceFilePath = "")
    {
        Validate(() => value, delegate { }, msg, sourceFilePath);
    }

    public static void IsFalse(bool value, string msg = null, [CallerFilePath] string sourceFilePath = "")
    {
        Validate(() => !value, delegate { }, msg, sourceFilePath);
    }

    public static void IsNull(object obj, string msg = null, [CallerFilePath] string sourceFilePath = "")
    {
        Validate(() => ReferenceEquals(obj, null), delegate { }, msg, sourceFilePath);
    }

    public static void IsNotNull(object obj, string msg = null, [CallerFilePath] string sourceFilePath = "")
    {
        Validate(() => !ReferenceEquals(obj, null), delegate { }, msg, sourceFilePath);
    }

    public static void AreEqual(object expected, object actual, string msg = null, [CallerFilePath] string sourceFilePath = "")
    {
        // Equals compares values, so two separately boxed equal values count as equal.
        Validate(() => Equals(expected, actual), delegate { }, msg, sourceFilePath);
    }
    /// <summary>
    /// For int arguments, overload resolution prefers this overload over the object one, so the
    /// values are compared with == and never boxed.
    /// </summary>
    public static void AreEqual(int expected, int actual, string msg = null, [CallerFilePath] string sourceFilePath = "")
    {
        Validate(() => expected == actual, delegate { }, msg, sourceFilePath);
    }

    public static void AreEqual<TValue>(TValue expected, TValue actual, string msg = null, [CallerFilePath] string sourceFilePath = "") where TValue : IEquatable<TValue>
    {
        Validate(() => expected.Equals(actual), delegate { }, msg, sourceFilePath);
    }

    static void Validate(Func<bool> verifyCallback, UnityAction assert, string errorMsg, string sourceFilePath = "")
    {
        var exceptionType = typeof(T);

        if (exceptionType == typeof(Assertion))
        {
            assert();
            return;
        }

        if (!verifyCallback() && typeof(Exception).IsAssignableFrom(exceptionType))
        {
            // Activator needs T to have a public constructor taking a single string, such as
            // Exception(string). Otherwise it throws MissingMethodException instead of the
            // intended exception.
            throw Activator.CreateInstance(exceptionType, new object[] { errorMsg }) as Exception;
        }
    }
}
