using Galradex.Networking;
using Galradex.Networking.Core;

namespace Galradex.Login
{
    /// <summary>
    /// A basic login unit for login sequences.
    /// </summary>
    public abstract class LoginStepBase : RequestBase<ILoginStepResult>, ILoginStep
    {
        /// <summary>
        /// Steps get no result processor; their result passes unchanged to the next step or the
        /// subscriber.
        /// </summary>
        protected LoginStepBase() : base(null)
        {
        }
    }
}
