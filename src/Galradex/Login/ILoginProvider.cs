using System;

namespace Galradex.Login
{
    /// <summary>
    /// A provider of the login process.
    /// </summary>
    public interface ILoginProvider : ISystem
    {
        /// <summary>
        /// Gets an observable that can be used to start login process.
        /// </summary>
        /// <returns>An instance of <see cref="IObservable{T}"/> that runs the login.</returns>
        IObservable<ILoginStepResult> Login(ILoginStepInput loginData);
    }
}
