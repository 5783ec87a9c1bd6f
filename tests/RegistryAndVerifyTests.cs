using System;
using Xunit;

namespace Galradex.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor gives each test an empty
    /// DependencyManager.
    /// </summary>
    public class RegistryAndVerifyTests
    {
        interface IClock : ISystem { }
        class Clock : IClock { }
        class Counter : ISystem { }

        public RegistryAndVerifyTests() => TestScene.ClearStatic(typeof(DependencyManager), "_Instance");

        [Fact]
        public void RegisterResolveAndResolveOrCreate()
        {
            var first = new Clock();
            DependencyManager.Instance.RegisterType<IClock>(first);
            // A second registration for the same type leaves the first one in place.
            DependencyManager.Instance.RegisterType<IClock>(new Clock());
            Assert.Same(first, DependencyManager.Instance.Resolve<IClock>());

            var created = DependencyManager.Instance.ResolveOrCreate<Counter>();
            // ResolveOrCreate creates the system once and registers it, so later ResolveOrCreate
            // and Resolve calls return the same object.
            Assert.Same(created, DependencyManager.Instance.ResolveOrCreate<Counter>());
            Assert.Same(created, DependencyManager.Instance.Resolve<Counter>());
        }

        [Fact]
        public void NullAndUnknownTypesAreRejected()
        {
            Assert.Throws<ArgumentNullException>(() => DependencyManager.Instance.RegisterType<IClock>(null));
            // The error for an unregistered type names AppBootstrap.
            var error = Assert.Throws<ArgumentException>(() => DependencyManager.Instance.Resolve<IClock>());
            Assert.Contains("AppBootstrap", error.Message);
        }

        [Fact]
        public void EachCheckThrowsItsExceptionWithTheMessage()
        {
            Assert.Equal("t", Assert.Throws<InvalidOperationException>(() => Verify<InvalidOperationException>.IsTrue(false, "t")).Message);
            Assert.Throws<ArgumentException>(() => Verify<ArgumentException>.IsFalse(true, "f"));
            Assert.Throws<ArgumentException>(() => Verify<ArgumentException>.IsNull(new object(), "n"));
            Assert.Throws<ArgumentNullException>(() => Verify<ArgumentNullException>.IsNotNull(null, "nn"));
            Assert.Throws<ArgumentException>(() => Verify<ArgumentException>.AreEqual(1, 2, "i"));
            // Two separately boxed 1s pass, so the values are compared, not the references.
            Verify<ArgumentException>.AreEqual((object)1, (object)1, "boxed values are compared by value");
            Assert.Throws<ArgumentException>(() => Verify<ArgumentException>.AreEqual("a", "b", "e"));
            Verify<ArgumentException>.AreEqual("a", "a", "same");
            Verify<ArgumentException>.IsTrue(true);
        }

        [Fact]
        public void AssertionAndNonExceptionTypesNeverThrow()
        {
            // With Assertion, or with a type argument that is not an exception, a failed check
            // returns instead of throwing.
            Verify<Assertion>.IsTrue(false, "assert-only");
            Verify<string>.IsNotNull(null, "not an exception");
        }
    }
}
