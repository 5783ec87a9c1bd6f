using System;
using System.Linq;
using Galradex.Economy;
using Galradex.Lansavia.Payment;
using Galradex.Login;
using Galradex.Networking.Core;
using Galradex.Rx;
using Lansavia.Unity;
using PlayFab;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Galradex.Tests
{
    public class ScratchH2b
    {
        class OfferInput : IPurchaseOfferInput { public int OfferId { get; set; } public object CustomData { get; set; } }
        readonly ITestOutputHelper o; public ScratchH2b(ITestOutputHelper o) { this.o = o; }
        static object Get(OfferItemData i, string p) => typeof(OfferItemData).GetProperty(p).GetValue(i);
        void Buy(string label, int offer, Action before = null, int mark = 0)
        {
            before?.Invoke();
            var n = LansaviaPlatform.Orders.Count;
            string log = "";
            var req = new PurchaseOfferRequest<SimpleRequestResult>(new LansaviaPurchaseWithRmRequest(new LansaviaAndroidPaymentRequest()), null, null);
            req.Init(new OfferInput { OfferId = offer }).Subscribe(r => log += " next:" + r.OfferId + "[" + string.Join(",", r.Items.Select(i => $"{Get(i, "Id")}x{Get(i, "Amount")}{(i.IsBundle ? " bundle" : "")}{(i.IsVcPack ? " vc" : "")}")) + "]", e => log += " error:" + e.Message, () => log += " completed");
            if (mark != 0) LansaviaPlatform.Orders.Last().status = mark;
            for (int i = 0; i < 60; i++) EngineHost.Frame();
            var ord = LansaviaPlatform.Orders.Count > n ? LansaviaPlatform.Orders.Last() : null;
            o.WriteLine($"{label}:{log} | orders+{LansaviaPlatform.Orders.Count - n} " + (ord == null ? "" : Newtonsoft.Json.JsonConvert.SerializeObject(ord)));
        }
        [Fact]
        public void Go()
        {
            PlayFabTitle.Current = new PlayFabTitle();
            LansaviaPlatform.User = new Person { id = "u-200", nickname = "Mio", languagesSpoken = "en", grade = "1" };
            SdkPlugin.settings = new SdkSettings { appId = "galradex", environment = "sandbox" };
            TestScene.Load(() => Scene.AddAppBootstrap());
            DependencyManager.Instance.Resolve<ILoginProvider>().Login(null).Subscribe(_ => { });
            for (int i = 0; i < 10; i++) EngineHost.Frame();
            o.WriteLine(string.Join(" ", DependencyManager.Instance.Resolve<ICatalogProvider>().GetPlayFabInfo()));
            Buy("unpaid", 2);
            Buy("paid2", 2, null, 2);
            Buy("paid1", 1, null, 2);
            Buy("paid3", 3, null, 2);
            Buy("cancelled", 2, null, 3);
            Buy("expired", 2, null, 4);
            Buy("pageerror", 2, () => LansaviaPlatform.NextPageEvent = new WebViewEvent { kind = WebViewEventKind.LoadPageError, message = "net::ERR_CONNECTION_REFUSED" });
            Buy("urlignored", 2, () => LansaviaPlatform.NextPageEvent = new WebViewEvent { kind = WebViewEventKind.UrlIgnored });
            Buy("order0", 2, () => LansaviaPlatform.NextOrderAnswer = new RawResult { statusCode = 0 });
            o.WriteLine("unknown offer: " + DependencyManager.Instance.Resolve<ICatalogProvider>().FindOffer(99));
        }
    }
}
