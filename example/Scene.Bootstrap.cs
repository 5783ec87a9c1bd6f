// The AppBootstrap object: first in the scene, so the systems are registered before others wake.
using UnityEngine;

static partial class Scene
{
    public static AppBootstrap AddAppBootstrap()
    {
        var bootstrap = new GameObject("AppBootstrap").AddComponent<AppBootstrap>();
        Set(bootstrap, "_CurrencyCodes", new[] { new AppBootstrap.CurrencyCode { Id = 1, Code = "GD" } });
        Set(bootstrap, "_PlayFabTitleId", "6A1D0");
        return bootstrap;
    }
}
