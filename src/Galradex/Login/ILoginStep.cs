using Galradex.Networking.Core;

namespace Galradex.Login
{
    /// <summary>
    /// One step of a login sequence: a request that is given the previous step's result.
    /// </summary>
    public interface ILoginStep : IRequestBase<ILoginStepResult>
    {
    }

    /// <summary>
    /// The data a login step starts from.
    /// </summary>
    public interface ILoginStepInput : IRequestInput
    {
    }

    /// <summary>
    /// A step's result, which is also the next step's input.
    /// </summary>
    public interface ILoginStepResult : ILoginStepInput, IRequestResult
    {
    }
}
