using System;
using System.Collections.Generic;
using System.Linq;
using Galradex.Economy;
using Galradex.Networking;
using Galradex.Networking.Core;
using Galradex.Networking.Error;
using Galradex.Networking.Retry;
using Galradex.PlayFab.Analytics;
using Galradex.PlayFab.Core;
using Galradex.PlayFab.Requests;
using Galradex.Rx;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using GetTimeRequest = Galradex.PlayFab.Requests.GetTimeRequest;
using GetTitleNewsRequest = Galradex.PlayFab.Requests.GetTitleNewsRequest;
using UpdateUserDataRequest = Galradex.PlayFab.Requests.UpdateUserDataRequest;
using UnityEngine;
using Xunit;

namespace Galradex.Tests
{
    /// <summary>
    /// The PlayFab requests run through AppBootstrap's registrations against the in-memory title,
    /// which one custom-id account is logged in to.
    /// </summary>
    public class RequestsTests
    {
        class Outcome<T>
        {
            public T Value;
            public Exception Error;
            public bool Completed;
        }

        class EchoResult : CloudScriptRequestResult
        {
            public string SessionId;
        }

        /// <summary>
        /// Each test instance installs its own in-memory title as the current one, so catalog,
        /// functions and session never carry over between tests.
        /// </summary>
        readonly PlayFabTitle m_title = PlayFabTitle.Current = new PlayFabTitle();

        /// <summary>
        /// SessionData and CloudScriptRequest are reached through reflection by name. Renaming
        /// either makes GetType return null and this initializer throw.
        /// </summary>
        static readonly System.Reflection.Assembly s_parts = typeof(CloudScriptRequestSettings).Assembly;
        static readonly System.Reflection.PropertyInfo s_sessionId = s_parts.GetType("Galradex.PlayFab.Requests.SessionData").GetProperty("SessionId");

        public RequestsTests()
        {
            TestScene.Load(() => Scene.AddAppBootstrap());
            ((List<float>)s_parts.GetType("Galradex.PlayFab.Requests.CloudScriptRequest").GetProperty("RequestTimes").GetValue(null)).Clear();
            s_sessionId.SetValue(null, null);
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "player-1", CreateAccount = true }, r => PlayFabLoginData.Entity = r.EntityToken.Entity, null);
            // One frame lets the login callback run and set the entity before any request is made.
            EngineHost.Frame();
        }

        /// <summary>
        /// Subscribes without advancing the engine, so several requests can be queued in the same
        /// frame.
        /// </summary>
        static Outcome<T> Start<T>(IRequestBase<T> request, IRequestInput input = null) where T : IRequestResult
        {
            var outcome = new Outcome<T>();
            request.Init(input).Subscribe(v => outcome.Value = v, e => outcome.Error = e, () => outcome.Completed = true);
            return outcome;
        }

        static Outcome<T> Run<T>(IRequestBase<T> request, IRequestInput input = null) where T : IRequestResult
        {
            var outcome = Start(request, input);
            EngineHost.Frame();
            return outcome;
        }

        static T Systems<T>() where T : ISystem => DependencyManager.Instance.Resolve<T>();

        [Fact]
        public void SessionIdIsCarriedByTheNextCloudScriptCall()
        {
            // Echo returns the SessionId it finds in its own parameter, which shows whether the
            // request attached one.
            m_title.Functions["Echo"] = parameter => new { SessionId = (string)JObject.Parse((string)parameter)["SessionId"] };
            Assert.True(Run(new GenerateSessionIdRequest()).Completed);
            var first = (string)s_sessionId.GetValue(null);
            Assert.NotNull(first);
            Assert.Equal(first, Run(new CloudScriptRequest<EchoResult>("Echo"), new CloudScriptRequestInput()).Value.SessionId);

            Run(new GenerateSessionIdRequest());
            var second = (string)s_sessionId.GetValue(null);
            Assert.NotEqual(first, second);
            Assert.Equal(second, Run(new CloudScriptRequest<EchoResult>("Echo"), new CloudScriptRequestInput()).Value.SessionId);

            // A failed script call reaches the caller.
            m_title.Functions.Remove("GenerateSessionId");
            Assert.Contains("CloudScriptNotFound", Assert.IsType<PlayFabException>(Run(new GenerateSessionIdRequest()).Error).Message);
        }

        [Fact]
        public void CloudScriptResultsAndErrors()
        {
            int multiSessions = 0;
            Systems<IMultiSessionController>().MultiSessionDetected += () => multiSessions++;
            m_title.Functions["Ok"] = _ => { m_title.ScriptLogs.Add(new LogStatement { Level = "Info", Message = "granted" }); return "{\"SessionId\":\"from script\"}"; };
            // The script reports a multi-session, yet the result has the flag false and the event
            // does not fire while an error code is present.
            m_title.Functions["Fails"] = _ => { m_title.ScriptLogs.Add(new LogStatement { Level = "Error", Message = "denied" }); return new { ErrorCode = 7, ErrorMessage = "not allowed", MultiSessionDetected = true }; };
            // With no error code, the same flag does set MultiSessionDetected and raises the
            // event.
            m_title.Functions["Elsewhere"] = _ => new { MultiSessionDetected = true };

            // With debug logs on, a script's own log lines are logged as one block, an error if any line is.
            var logged = new List<(LogType, string)>();
            Application.LogCallback onLog = (message, stack, type) => { if (message.Contains("Cloud Script logs")) logged.Add((type, message)); };
            Application.logMessageReceived += onLog;
            CloudScriptRequestSettings.EnableDebugLogs = true;
            var ok = Run(new CloudScriptRequest<EchoResult>("Ok"), new CloudScriptRequestInput());
            var failed = Assert.IsType<GameLogicException>(Run(new CloudScriptRequest<EchoResult>("Fails"), new CloudScriptRequestInput()).Error);
            // The debug-log flag is static, so it is switched off here before other tests run.
            CloudScriptRequestSettings.EnableDebugLogs = false;
            Application.logMessageReceived -= onLog;
            // Carriage returns are stripped so that the platform's line endings don't change the
            // comparison.
            Assert.Equal(new[] { (LogType.Log, "Ok Cloud Script logs:\nInfo: granted\n"), (LogType.Error, "Fails Cloud Script logs:\nError: denied\n") },
                logged.Select(l => (l.Item1, l.Item2.Replace("\r", ""))));

            Assert.True(ok.Completed);
            Assert.Equal("from script", ok.Value.SessionId);
            Assert.Equal((7, "not allowed", false), (failed.ErrorCode, failed.ErrorMessage, failed.MultiSessionDetected));
            Assert.Equal(0, multiSessions);

            Assert.True(Assert.IsType<GameLogicException>(Run(new CloudScriptRequest<EchoResult>("Elsewhere"), new CloudScriptRequestInput()).Error).MultiSessionDetected);
            Assert.Equal(1, multiSessions);

            var missing = Run(new CloudScriptRequest<EchoResult>("Missing"), new CloudScriptRequestInput()).Error;
            Assert.Contains("CloudScriptNotFound", Assert.IsType<PlayFabException>(missing).Message);

            // A script that returns nothing fails the request instead of leaving it unanswered.
            m_title.Functions["Nothing"] = _ => null;
            // The message names the result type the request tried to read.
            Assert.Equal("Could not deserialize result as: EchoResult", Run(new CloudScriptRequest<EchoResult>("Nothing"), new CloudScriptRequestInput()).Error.Message);
        }

        [Fact]
        public void RateLimitHoldsTheTenthCallUntilTheWindowAllows()
        {
            m_title.Functions["Ok"] = _ => new { };
            var calls = Enumerable.Range(0, 10).Select(_ => Start(new CloudScriptRequest<EchoResult>("Ok"), new CloudScriptRequestInput())).ToList();
            EngineHost.Frame();
            // Nine calls go out in the same frame. The tenth is held by the rate limit.
            Assert.Equal(9, calls.Count(c => c.Completed));

            // The tenth call is still pending at 15.3 s and done by 15.6 s, which is just after
            // the 15.5 s window measured from the first nine.
            EngineHost.RunFor(15.3f);
            Assert.False(calls[9].Completed);
            EngineHost.RunFor(0.3f);
            Assert.True(calls[9].Completed);

            // The oldest call in the window is now older than 15.5 s, so the next one goes at once.
            Assert.True(Run(new CloudScriptRequest<EchoResult>("Ok"), new CloudScriptRequestInput()).Completed);
        }

        [Fact]
        public void ServerTimeIsPairedWithGameTimeAndASlowAnswerIsRetried()
        {
            var time = Run(new GetTimeRequest());
            // TimeInGame is realtimeSinceStartup of the frame in which the answer arrived.
            Assert.Equal(Time.realtimeSinceStartup, time.Value.TimeInGame);
            Assert.InRange((DateTimeOffset.UtcNow - time.Value.TimeUtc).TotalSeconds, 0, 1);

            var slow = Start(new GetTimeRequest());
            // After a 3 s frame the answer has still not come back. It completes within a further
            // 1.1 s.
            EngineHost.Frame(3f);
            Assert.False(slow.Completed);
            EngineHost.RunFor(1.1f);
            Assert.True(slow.Completed);
        }

        [Fact]
        public void TitleNewsComeBackNewestFirst()
        {
            m_title.News.Add(new TitleNewsItem { NewsId = "old", Timestamp = new DateTime(2024, 1, 1) });
            m_title.News.Add(new TitleNewsItem { NewsId = "new", Timestamp = new DateTime(2024, 2, 1) });
            // The items are added oldest first and returned newest first.
            Assert.Equal(new[] { "new", "old" }, Run(new GetTitleNewsRequest()).Value.Result.News.Select(n => n.NewsId));
        }

        [Fact]
        public void PurchaseSortsBundlesItemsWithUsesAndCurrencyPacks()
        {
            // Item 10 costs 50 GD and bundles item 11 (5 uses) and item 12, which grants 100 GD.
            m_title.Catalog["10"] = new PlayFabTitle.CatalogItem { ItemId = "10", Prices = { ["GD"] = 50 }, BundledItems = new List<string> { "11", "12" } };
            m_title.Catalog["11"] = new PlayFabTitle.CatalogItem { ItemId = "11", Uses = 5 };
            m_title.Catalog["12"] = new PlayFabTitle.CatalogItem { ItemId = "12", BundledCurrencies = new Dictionary<string, int> { ["GD"] = 100 } };
            m_title.Session.VirtualCurrency["GD"] = 60;

            var bought = Run(new PlayFabPurchaseItemRequest(null), Input(10, 50)).Value;
            Assert.Equal(10, bought.OfferId);
            Assert.Equal(new[] { "10:0:True:False", "11:5:False:False", "12:0:False:True" }, bought.Items.Select(i => $"{Read(i, "Id")}:{Read(i, "Amount")}:{i.IsBundle}:{i.IsVcPack}"));
            // The balance is 60 − 50 + 100 = 110, so the bundled currency is credited as part of
            // the purchase.
            Assert.Equal(110, m_title.Session.VirtualCurrency["GD"]);

            // 49 GD is one short of the price of 50.
            m_title.Session.VirtualCurrency["GD"] = 49;
            Assert.Contains("InsufficientFunds", Assert.IsType<PlayFabException>(Run(new PlayFabPurchaseItemRequest(null), Input(10, 50)).Error).Message);
            // Item 99 is not in the catalog.
            Assert.Contains("ItemNotFound", Assert.IsType<PlayFabException>(Run(new PlayFabPurchaseItemRequest(null), Input(99, 50)).Error).Message);
        }

        static PurchaseItemInput Input(int itemId, int price) => new PurchaseItemInput(itemId, price, "GD");

        static object Read(OfferItemData item, string property) => typeof(OfferItemData).GetProperty(property).GetValue(item);

        [Fact]
        public void UserDataKeysAreSetAndRemoved()
        {
            m_title.Session.UserData["old"] = new UserDataRecord { Value = "x" };
            Run(new UpdateUserDataRequest(), new UpdateUserDataRequest.UpdateUserDataArg
            {
                Data = new Dictionary<string, string> { ["level"] = "3" }, KeysToRemove = new List<string> { "old" }, Permission = UserDataPermission.Public
            });
            // "old" is removed, and "level" is stored with the requested Public permission.
            Assert.Equal("level=3 Public", string.Join(",", m_title.Session.UserData.Select(p => $"{p.Key}={p.Value.Value} {p.Value.Permission}")));
        }

        [Fact]
        public void PlayerAndTelemetryEventsReachTheEventLog()
        {
            var body = new Dictionary<string, object> { ["stage"] = 4 };
            Assert.True(Run(new WritePlayerEventRequest(), new WritePlayerEventRequest.WritePlayerEventArg { EventName = "stage_won", Body = body }).Completed);
            Assert.True(Run(new WriteTelemetryEventRequest(), new WriteTelemetryEventRequest.WriteTelemetryEventArg { EventName = "fps", Body = body }).Completed);

            // Player events land in title.player and telemetry events in custom.analytics. The
            // player payload is kept as the same object, while the telemetry payload is serialized
            // to JSON.
            Assert.Equal(new[] { "title.player/stage_won", "custom.analytics/fps" }, m_title.Events.Select(e => e.EventNamespace + "/" + e.Name));
            Assert.All(m_title.Events, e => Assert.Equal(m_title.Session.EntityId, e.Entity.Id));
            Assert.Same(body, m_title.Events[0].Payload);
            Assert.Equal("{\"stage\":4}", m_title.Events[1].PayloadJSON);
        }

        [Fact]
        public void UnreachableTitleIsRetriedOnTheBackOff()
        {
            var retry = Systems<IRetryController>();
            int failures = 0, lost = 0, restored = 0;
            retry.ForceRetryBecameAvailable += () => failures++;
            retry.ConnectionLost += () => lost++;
            retry.ConnectionRestored += () => restored++;
            m_title.Unreachable = true;

            // Each failure makes ForceRetry available, the first one included.
            var time = Run(new GetTimeRequest());
            // Timeline: failures at 0, 1 and 3 s, with ConnectionLost on the third. The checks at
            // 0.9/1.1 and 2.9/3.2 s sit on either side of each wait.
            Assert.Equal(1, failures);
            // Waits of 1 s, then 2 s; the third failure raises ConnectionLost.
            foreach (var (wait, expected) in new[] { (0.9f, 1), (0.2f, 2), (1.8f, 2), (0.3f, 3) })
            {
                EngineHost.RunFor(wait);
                Assert.Equal(expected, failures);
            }
            Assert.Equal(1, lost);

            // A forced retry goes at once and keeps the 4 s step; the retry after it waits 8 s.
            retry.ForceRetry();
            // The forced retry fails in the same frame. The next automatic one then comes 4 s
            // later, after 3.8 s it has not run and after 4.1 s it has.
            EngineHost.Frame();
            Assert.Equal(4, failures);
            EngineHost.RunFor(3.8f);
            Assert.Equal(4, failures);
            EngineHost.RunFor(0.3f);
            Assert.Equal(5, failures);

            m_title.Unreachable = false;
            // The following wait is 8 s, and that retry reaches the title, so the request
            // completes with no error.
            EngineHost.RunFor(7.8f);
            Assert.False(time.Completed);
            EngineHost.RunFor(0.3f);
            Assert.True(time.Completed);
            Assert.Null(time.Error);
            // Connection lost and restored each fire exactly once across the whole outage.
            Assert.Equal((1, 1), (lost, restored));
        }

        [Fact]
        public void ErrorHandlerMapsConnectionErrorsAndPassesOthersOn()
        {
            var observer = new Errors();
            // An HTTP 408 becomes a ConnectionException even when the error code is Unknown.
            ErrorHandler.Handle(new PlayFabError { HttpCode = 408, Error = PlayFabErrorCode.Unknown }, observer);
            foreach (var code in new[] { PlayFabErrorCode.ServiceUnavailable, PlayFabErrorCode.InternalServerError, PlayFabErrorCode.DownstreamServiceUnavailable, PlayFabErrorCode.ConnectionError })
                ErrorHandler.Handle(new PlayFabError { HttpCode = 500, Error = code }, observer);

            // The three service codes are mapped to ConnectionException. The ConnectionError code
            // itself is passed on as a PlayFabException.
            Assert.Equal("CCCCP", string.Concat(observer.Seen.Select(e => e is ConnectionException ? "C" : e is PlayFabException ? "P" : "?")));
        }

        class Errors : IObserver<int>
        {
            public readonly List<Exception> Seen = new List<Exception>();
            public void OnNext(int value) { }
            public void OnError(Exception error) => Seen.Add(error);
            public void OnCompleted() { }
        }

        [Fact]
        public void WrapperNotifiesAndLogsErrors()
        {
            var notified = new List<string>();
            ((SimpleErrorNotifier)Systems<IErrorNotifier>()).ErrorOccured += notified.Add;
            var logged = new List<LogType>();
            Application.LogCallback onLog = (message, stack, type) => logged.Add(type);
            Application.logMessageReceived += onLog;
            // With no session, the title answers NotAuthenticated.
            m_title.Session = null;
            try
            {
                // The wrapper sends the error message to the notifier and logs the error as an
                // exception.
                var error = Run(new GetTimeRequest().Wrap(blockUI: false)).Error;
                Assert.Contains("NotAuthenticated", Assert.IsType<PlayFabException>(error).Message);
                Assert.Equal(new[] { error.Message }, notified);
                Assert.Contains(LogType.Exception, logged);
            }
            finally
            {
                // The log handler is removed even if an assertion fails, so it does not outlive
                // this test.
                Application.logMessageReceived -= onLog;
            }

            Systems<IProcessResultService>().Process(new SimpleRequestResult { ErrorCode = 3, ErrorMessage = "bad result" });
            // A result with no error code sends no notification, so the count stays at two.
            Systems<IProcessResultService>().Process(new SimpleRequestResult());
            Assert.Equal("bad result", notified.Last());
            Assert.Equal(2, notified.Count);
        }

        [Fact]
        public void OnlyOneSubscriptionRunsAtATime()
        {
            var request = new GetTimeRequest();
            Start(request);
            // A second Subscribe while the first is still running throws. Once the frame completes
            // it, the request can be run again.
            Assert.Throws<InvalidOperationException>(() => { request.Subscribe(_ => { }); });
            EngineHost.Frame();
            Assert.True(Run(request).Completed);
        }

        [Fact]
        public void CurrencyCodesConvertBothWays()
        {
            var currencies = (PlayFabCurrencyConversionProvider)Systems<ICurrencyConversionProvider>();
            Assert.Equal((1, "GD"), (currencies.ToId("GD"), currencies.ToCode(1)));
            // An unknown code throws instead of returning a default id.
            Assert.Throws<KeyNotFoundException>(() => currencies.ToId("XX"));
        }
    }
}
