// The platform login screen, and the platform's sign-in service that its plug-in would register.
using PlatformLogin;
using PlatformLogin.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Scene
{
    public static PlatformSignIn AddPlatformLogin(Transform canvas)
    {
        var signIn = new PlatformSignIn();
        signIn.Accounts.Add(new PlatformSignIn.Account { Login = "player", Password = "secret", UserId = "user-1001" });
        signIn.Accounts.Add(new PlatformSignIn.Account { Login = "banned", Password = "secret", UserId = "user-1002", Locked = true });
        DependencyManager.Instance.RegisterType<IPlatformLoginProvider>(signIn);

        var screen = Child(canvas, "PlatformLogin");
        screen.AddComponent<CanvasGroup>();
        var view = screen.AddComponent<PlatformLoginView>();
        var password = Child(screen.transform, "PasswordField").AddComponent<TMP_InputField>();
        password.contentType = TMP_InputField.ContentType.Password;
        Set(view, "loginField", Child(screen.transform, "LoginField").AddComponent<TMP_InputField>());
        Set(view, "passwordField", password);
        Set(view, "autologinToggle", Child(screen.transform, "AutologinToggle").AddComponent<Toggle>());
        Set(view, "loginButton", Child(screen.transform, "LoginButton").AddComponent<Button>());
        Set(view, "messageText", Child(screen.transform, "LoginMessage").AddComponent<TextMeshProUGUI>());
        Set(screen.AddComponent<PlatformLoginBootstrapper>(), "view", view);
        return signIn;
    }
}
