/*
 * Contract for a login backend that signs in with a login and password or with a stored autologin
 * token, and reports success or a typed error through callbacks.
 */
using UnityEngine.Events;

namespace PlatformLogin
{
    public interface IPlatformLoginProvider : ISystem
    {
        event UnityAction<string> LoggedIn;

        void Login(string login, string password,
            PlatformLoginCallback loginCallback, PlatformLoginErrorCallback errorCallback);

        void Login(string autologinToken,
            PlatformLoginCallback loginCallback, PlatformLoginErrorCallback errorCallback);
    }

    public delegate void PlatformLoginCallback(IPlatformLoginResult result);
    /// <summary>
    /// Each error type maps to a popup message key in the controller.
    /// </summary>
    public delegate void PlatformLoginErrorCallback(PlatformLoginErrorType errorType);

    public enum PlatformLoginErrorType
    {
        Unknown,
        AccountLocked,
        InvalidCredentials,
    }
}
