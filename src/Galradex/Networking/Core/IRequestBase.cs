/*
 * A request seen as an observable of results T, taking its input through Init.
 */
using System;

namespace Galradex.Networking.Core
{
    public interface IRequestBase<T> : IObservable<T> where T : IRequestResult
    {
        IRequestBase<T> Init(IRequestInput input);
    }
}
