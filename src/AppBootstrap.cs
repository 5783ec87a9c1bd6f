using System;
using System.Collections.Generic;
using Galradex.Actions;
using Galradex.Economy;
using Galradex.Lansavia.Login;
using Galradex.Login;
using Galradex.Networking;
using Galradex.Networking.Core;
using Galradex.Networking.Retry;
using Galradex.PlayFab.Core;
using Galradex.PlayFab.Login;
using Galradex.PlayFab.Requests;
using Galradex.Rx;
using Galradex.UniRx;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// The start of the game's systems: sets up the Rx layer and the request serializer and registers
/// every system the requests resolve. The scene must wake it before any object that resolves one.
/// </summary>
public class AppBootstrap : MonoBehaviour
{
    /// <summary>
    /// One virtual currency: its id in the game and its code on PlayFab.
    /// </summary>
    [Serializable]
    public class CurrencyCode
    {
        public int Id;
        public string Code;
    }

    [SerializeField] private CurrencyCode[] _CurrencyCodes = new CurrencyCode[0];
    [SerializeField] private string _PlayFabTitleId;

    private void Awake()
    {
        ObservableFactory.Init(new UniRxObservableFactory());
        CloudScriptRequestSettings.Serializer = new JsonNetSerializer();
        PlayFabSettings.TitleId = _PlayFabTitleId;

        var codes = new Dictionary<int, string>();
        foreach (var currency in _CurrencyCodes)
            codes.Add(currency.Id, currency.Code);

        var systems = DependencyManager.Instance;
        systems.RegisterType<IRetryController>(new DelayedRetryController());
        systems.RegisterType<IErrorNotifier>(new SimpleErrorNotifier());
        systems.RegisterType<IMultiSessionController>(new SimpleMultiSessionController());
        systems.RegisterType<IProcessResultService>(new ProcessResultService());
        systems.RegisterType<ICurrencyConversionProvider>(new PlayFabCurrencyConversionProvider { Codes = codes });
        systems.RegisterType<ICatalogProvider>(new PlayFabCatalogProvider());
        systems.RegisterType<ILoginProvider>(new CompoundLoginProvider(new LansaviaAndroidLoginStep(),
            new PlayFabLoginStep(new PlayFabLoginResultProcessor(), new GetPlayerCombinedInfoRequestParams { GetUserAccountInfo = true })));

        var actions = new InterActionScheduler();
        systems.RegisterType<InterActionScheduler>(actions);
        gameObject.AddComponent<InterActionUpdateRunner>().Init(actions);
    }
}
