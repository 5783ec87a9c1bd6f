/*
 * Contract for the login screen. The click event passes the view itself so the controller can read
 * its fields, and Password is compared with the mask given to Init.
 */
using UnityEngine.Events;

namespace PlatformLogin.UI
{
    public interface IPlatformLoginView : ISystem
    {
        event UnityAction<IPlatformLoginView> LoginClicked;

        void Init(string passwordMock);
        void FillAutologin(string login);
        void SetMessage(string message);
        void SetLoginButtonEnabled(bool value);

        string Login { get; }
        string Password { get; }

        bool AutologinIsOn { get; }
    }
}
