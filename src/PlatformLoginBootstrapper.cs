/*
 * Unity entry point. Awake registers the scene's view so that the controller, created in Start
 * after every Awake has run, can resolve it in Init. LoggedIn is subscribed before Init runs.
 */
using PlatformLogin;
using PlatformLogin.UI;
using UnityEngine;

public sealed class PlatformLoginBootstrapper : MonoBehaviour
{
    [SerializeField] private PlatformLoginView view;

    private PlatformLoginController controller;

    private void Awake()
    {
        DependencyManager.Instance.RegisterType<IPlatformLoginView>(view);
    }

    private void Start()
    {
        controller = new PlatformLoginController();
        controller.LoggedIn += OnLoggedIn;
        controller.Init();
    }

    private void OnDestroy()
    {
        controller?.Dispose();
    }

    private void OnLoggedIn(string userId)
    {
        Debug.Log($"Platform login: {userId} logged in.");
    }
}
