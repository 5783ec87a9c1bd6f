/*
 * Drives the cross-promotion flow against a local CrossPromoServer and asserts on both the rows
 * the server stores and the messages the game logs. xUnit builds a new instance per test, so the
 * constructor loads a fresh scene with the cross promo under a Canvas, logs in player p1 and seeds
 * campaign 3 from game 7 to game 9. Dispose unhooks the log listener, shuts the server and resets
 * the static login and page URL, so no test leaks into the next. Network waits run frames through
 * TestScene.RunUntil up to Net, and timed behaviour is played with EngineHost.RunFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lansavia.Unity;
using Lansavia.Unity.CrossPromo;
using UnityEngine;
using Xunit;

namespace Galradex.Tests
{
    public class CrossPromoTests : IDisposable
    {
        /// <summary>Frames to wait for the server (real time: the first requests of a run take about a second).</summary>
        const int Net = 3000;

        readonly CrossPromoServer m_server = new CrossPromoServer("t0ken");
        readonly List<string> m_log = new List<string>();
        CrossPromoInitializer m_initializer;

        public CrossPromoTests()
        {
            Application.logMessageReceived += OnLog;
            TestScene.Load(() => m_initializer = Scene.AddCrossPromo(new GameObject("Canvas").transform));
            SdkPlugin.loginInfo = new LoginInfo { userId = "p1" };
            m_server.Campaigns.Add(new CrossPromoServer.Campaign
            {
                campaign_id = 3, source_game_id = 7, destination_game_id = 9, banner_url = m_server.Image(300, 100),
                mobile_url = "https://m.example/new.apk", mobile_bundle = "com.example.new"
            });
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            m_server.Dispose();
            SdkPlugin.loginInfo = null;
            Application.absoluteURL = "";
        }

        void OnLog(string text, string stackTrace, LogType type) => m_log.Add(text);

        CrossPromo Promo => m_initializer.Script;

        /// <summary>
        /// Passes the token the server was built with and game id 7, the seeded campaign's source
        /// game; level_5 matches the task key seeded in the AchieveTask test.
        /// </summary>
        void Initialize(string url = null) => m_initializer.Initialize(url ?? m_server.Url, "t0ken", "7", "level_5");

        int Logged(string start) => m_log.Count(l => l.StartsWith(start));

        [Fact]
        public void InitializeRecordsConfirmsRemindsAndShowsTheBannerThatLaunchesItsGame()
        {
            // Seeds a stored click on campaign 2 for p1 in game 7 and three tasks: one done but
            // unrewarded, one open, and one done and rewarded. Only the first should be confirmed,
            // which the single ConfirmTask log and its reward_received turning 1 check.
            m_server.StoredCampaigns.Add(new Dictionary<string, string> { ["game_id"] = "7", ["player_id"] = "p1", ["campaign_id"] = "2", ["token"] = "click-1", ["source_mobile_url"] = "https://m.example/old.apk" });
            m_server.Tasks.Add(new CrossPromoServer.Task { player_id = "p1", game_id = 7, task_key = "done", status = 1 });
            m_server.Tasks.Add(new CrossPromoServer.Task { player_id = "p1", game_id = 7, task_key = "open" });
            m_server.Tasks.Add(new CrossPromoServer.Task { player_id = "p1", game_id = 7, task_key = "paid", status = 1, reward_received = 1 });
            m_server.Reminders.Add(new CrossPromoServer.Remind { player_id = "p1", game_id = 7, name = "Win", end_date = "2030-01-02 03:04:05" });

            Initialize();
            Assert.True(TestScene.RunUntil(() => Promo.banner.alpha >= 1, Net));

            var record = Assert.Single(m_server.Records);
            Assert.Equal(("7", "p1", "2", "click-1"), (record["login_game_id"], record["player_id"], record["campaign_id"], record["click_token"]));
            Assert.Equal(1, Logged("CrossPromo ConfirmTask"));
            Assert.Equal(1, m_server.Tasks[0].reward_received);
            // The reminder's end date is read as UTC and shown in local time, so the expected text
            // is built the same way to pass in any time zone.
            var end = DateTime.SpecifyKind(new DateTime(2030, 1, 2, 3, 4, 5), DateTimeKind.Utc).ToLocalTime();
            Assert.Equal("Complete until <b>" + end + "</b> the mission: <b>Win</b> to win the cross promo reward!", Promo.missionReminderText.text);
            Assert.True(Promo.glassPane.gameObject.activeSelf);
            // The 300 by 100 banner image is shown at 720 by 240, which is 2.4 times its size with
            // the aspect ratio kept.
            Assert.Equal(new Vector2(720, 240), ((RectTransform)Promo.banner.transform).sizeDelta);

            // Clicking the banner hides it, opens the destination campaign's mobile_url and stores
            // a new click for game 9 with a fresh token.
            EngineHost.Click(Promo.banner.gameObject);
            Assert.False(Promo.banner.gameObject.activeSelf);
            Assert.True(TestScene.RunUntil(() => m_log.Contains("OpenURL: https://m.example/new.apk"), Net));
            var stored = m_server.StoredCampaigns.Last();
            Assert.Equal(("9", "p1", "3"), (stored["game_id"], stored["player_id"], stored["campaign_id"]));
            Assert.NotEmpty(stored["token"]);

            // Returning from an achieved task still launches the game that brought the player here.
            Promo.AchieveTask("open");
            Assert.True(TestScene.RunUntil(() => Promo.archieveTask.gameObject.activeSelf, Net));
            EngineHost.Click(Promo.archieveTaskReturn.gameObject);
            Assert.Contains("OpenURL: https://m.example/old.apk", m_log);
        }

        [Fact]
        public void AchieveTaskShowsTheTaskBannerOrElseTheBoxThatClosesAfter15Seconds()
        {
            m_server.Tasks.Add(new CrossPromoServer.Task { player_id = "p1", game_id = 5, task_key = "level_5", banner_url = m_server.Image(200, 200) });
            m_server.Tasks.Add(new CrossPromoServer.Task { player_id = "p1", game_id = 5, task_key = "win" });
            Initialize();
            Assert.True(TestScene.RunUntil(() => Promo.banner.alpha >= 1, Net));
            EngineHost.Click(Promo.glassPane.gameObject);
            Assert.False(Promo.banner.gameObject.activeSelf || Promo.glassPane.gameObject.activeSelf);

            // The button achieves level_5, the key Initialize was given; that task has a banner
            // image, so its banner shows instead of the box, and the server marks the task done.
            EngineHost.Click(GameObject.Find("AchieveTaskButton"));
            Assert.True(TestScene.RunUntil(() => Promo.archieveTaskBanner.alpha >= 1, Net));
            Assert.Equal(1, m_server.Tasks[0].status);
            Assert.True(Promo.glassPane.gameObject.activeSelf);
            Assert.False(Promo.archieveTask.gameObject.activeSelf);
            // The 200 by 200 task image is shown at 360 by 360, a factor of 1.8.
            Assert.Equal(new Vector2(360, 360), ((RectTransform)Promo.archieveTaskBanner.transform).sizeDelta);
            EngineHost.Click(Promo.glassPane.gameObject);
            Assert.False(Promo.archieveTaskBanner.gameObject.activeSelf || Promo.glassPane.gameObject.activeSelf);

            Promo.AchieveTask("win");
            Assert.True(TestScene.RunUntil(() => Promo.archieveTask.gameObject.activeSelf, Net));
            Assert.False(Promo.glassPane.gameObject.activeSelf);
            // The box for a task without a banner is still open at 14.5 seconds and closed by 16,
            // so it closes after about 15 seconds.
            EngineHost.RunFor(14.5f);
            Assert.True(Promo.archieveTask.gameObject.activeSelf);
            EngineHost.RunFor(1.5f);
            Assert.False(Promo.archieveTask.gameObject.activeSelf);
        }

        [Fact]
        public void InitializeIsRetriedFiveTimesWithoutAUserAndCallsLogTheirNetworkError()
        {
            SdkPlugin.loginInfo = null;
            Initialize();
            // Without a user the first attempt logs once right away; four retries follow within
            // 4.5 seconds and the fifth by 7.5, six messages in all, and nothing reaches the
            // server.
            Assert.Equal(1, Logged("CrossPromo: "));
            EngineHost.RunFor(4.5f);
            Assert.Equal(5, Logged("CrossPromo: "));
            EngineHost.RunFor(3);
            Assert.Equal(6, Logged("CrossPromo: "));
            Assert.Empty(m_server.Records);

            SdkPlugin.loginInfo = new LoginInfo { userId = "p1" };
            // Creating and then disposing a server yields a URL that nothing listens on, so both
            // calls below fail with a network error.
            var down = new CrossPromoServer("t0ken");
            down.Dispose();
            int before = m_log.Count;
            Initialize(down.Url);
            m_initializer.AchieveTask();
            Assert.True(TestScene.RunUntil(() => m_log.Count - before == 3, Net));
            // Three lines: the campaign-info request, then one connection error each for
            // Initialize and AchieveTask.
            Assert.Equal(new[] { "CrossPromo GetCampaignInfo: " + down.Url + "campaign-info?playerId=p1&gameId=7", "Connection refused", "Connection refused" },
                m_log.Skip(before));
        }

        [Fact]
        public void URLHelperReadsTheOwnerFromThePageURL()
        {
            Application.absoluteURL = "https://games.example/play?owner=player%2B1&lang=en+GB&debug";
            // %2B decodes to a plus, a plus decodes to a space, and a key with no equals sign maps
            // to an empty string.
            Assert.Equal(new Dictionary<string, string> { ["owner"] = "player+1", ["lang"] = "en GB", ["debug"] = "" }, URLHelper.GetURLParametes());
            Assert.Equal("player+1", URLHelper.GetPlayerIdFromURL());
            Application.absoluteURL = "https://games.example/play";
            // With no query string there is no owner, so the result is null.
            Assert.Null(URLHelper.GetPlayerIdFromURL());
        }
    }
}
