using System;
using System.Text;
using Galradex.Lansavia.Core;
using Galradex.Login;
using Galradex.PlayFab.Core;
using Galradex.PlayFab.Login;
using Lansavia.Unity;
using PlayFab;
using UnityEngine;
using Galradex.Rx;
using Xunit;
using Xunit.Abstractions;

namespace Galradex.Tests
{
    public class ScratchH2
    {
        readonly ITestOutputHelper o; public ScratchH2(ITestOutputHelper o) { this.o = o; }
        void Run(string label, Person user, Action before = null, int disposeAt = -1)
        {
            PlayFabTitle.Current = new PlayFabTitle();
            LansaviaPlatform.User = user;
            CoreData.UserId = null;
            TestScene.Load(() => Scene.AddAppBootstrap());
            before?.Invoke();
            var provider = DependencyManager.Instance.Resolve<ILoginProvider>();
            string log = "";
            var sub = provider.Login(null).Subscribe(r => log += $" next:{r.GetType().Name}", e => log += $" error:{e.GetType().Name}:{e.Message.Replace("\n"," | ")}", () => log += " completed");
            for (int i = 0; i < 120; i++) { if (i == disposeAt) { sub.Dispose(); log += $" disposed@{i}"; } EngineHost.Frame(); }
            o.WriteLine($"{label}:{log} | CoreData.UserId={CoreData.UserId} loginInfo={SdkPlugin.loginInfo?.userId} accounts=[{string.Join(",", PlayFabTitle.Current.Accounts.Keys)}] PlayFabId={PlayFabLoginData.PlayFabId} ticket={PlayFabLoginData.SessionTicket} entity={PlayFabLoginData.Entity?.Id}/{PlayFabLoginData.Entity?.Type} first={PlayFabLoginData.FirstLoginDate}");
            // second login
            if (label == "ok") { log = ""; provider.Login(null).Subscribe(r => log += $" next:{((PlayFabLoginStepResult)r).LoginResult.PlayFabId} new={((PlayFabLoginStepResult)r).LoginResult.NewlyCreated}", e => log += " error:" + e.Message, () => log += " completed"); for (int i = 0; i < 10; i++) EngineHost.Frame(); o.WriteLine("second:" + log + " accounts=" + PlayFabTitle.Current.Accounts.Count); }
        }
        [Fact]
        public void Go()
        {
            var p = new Person { id = "u-100", nickname = "Rin", languagesSpoken = "ja", grade = "2" };
            Run("ok", p);
            Run("grade-not-number", new Person { id = "u-101", nickname = "Kai", languagesSpoken = "en", grade = "verified" });
            Run("nobody", null);
            Run("403", p, () => LansaviaPlatform.NextProfileAnswer = new RawResult { statusCode = 403, body = Encoding.UTF8.GetBytes("banned") });
            Run("status0", p, () => LansaviaPlatform.NextProfileAnswer = new RawResult { statusCode = 0 });
            Run("dispose-lansavia", p, null, 0);
            Run("dispose-playfab", p, null, 2);
        }
    }
}
