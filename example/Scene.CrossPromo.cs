// The cross-promotion overlay (CrossPromo with its panels, and its CrossPromoInitializer), a button
// that reports the game's task as a game's script would, and the overlay's start. Settings of the
// host (environment): CROSSPROMO_URL (unset: the stand-in server, started with a little demo data),
// CROSSPROMO_TOKEN, CROSSPROMO_GAME_ID, CROSSPROMO_TASK_KEY, CROSSPROMO_USER (the signed-in platform
// user; empty: nobody).
using System;
using System.Collections.Generic;
using Lansavia.Unity;
using Lansavia.Unity.CrossPromo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static partial class Scene
{
    public static CrossPromoInitializer AddCrossPromo(Transform canvas)
    {
        var root = Child(canvas, "CrossPromo");
        var promo = root.AddComponent<CrossPromo>();
        promo.bannerPadding = 0.1f;
        promo.glassPane = PromoPanel(root.transform, "PromoGlassPane", typeof(Button));
        promo.banner = PromoPanel(PromoFrame(root.transform, "PromoBannerFrame", 800, 450), "PromoBanner", typeof(RawImage), typeof(EventTrigger));
        promo.bannerClose = Child(promo.banner.transform, "PromoBannerClose").AddComponent<Button>();
        promo.archieveTask = PromoPanel(root.transform, "TaskAchievedBox");
        promo.archieveTaskReturn = Child(promo.archieveTask.transform, "TaskAchievedReturn").AddComponent<Button>();
        promo.archieveTaskClose = Child(promo.archieveTask.transform, "TaskAchievedClose").AddComponent<Button>();
        promo.archieveTaskBanner = PromoPanel(PromoFrame(root.transform, "TaskBannerFrame", 600, 400), "TaskBanner", typeof(RawImage), typeof(EventTrigger));
        promo.archieveTaskBannerClose = Child(promo.archieveTaskBanner.transform, "TaskBannerClose").AddComponent<Button>();
        promo.missionReminder = PromoPanel(root.transform, "MissionReminder");
        promo.missionReminderText = Child(promo.missionReminder.transform, "MissionReminderText").AddComponent<Text>();
        promo.missionReminderClose = Child(promo.missionReminder.transform, "MissionReminderClose").AddComponent<Button>();
        var initializer = root.AddComponent<CrossPromoInitializer>();
        initializer.Script = promo;
        Child(canvas, "AchieveTaskButton").AddComponent<Button>().onClick.AddListener(initializer.AchieveTask);
        return initializer;
    }

    /// <summary>Starts the overlay with the host's settings, signing the platform user in first;
    /// returns the stand-in server it started, if any.</summary>
    public static CrossPromoServer StartCrossPromo()
    {
        string Setting(string name, string value) => Environment.GetEnvironmentVariable(name) ?? value;
        var url = Setting("CROSSPROMO_URL", null);
        var server = url == null ? new CrossPromoServer("demo-token") : null;
        if (server != null)
        {
            url = server.Url;
            server.Campaigns.Add(new CrossPromoServer.Campaign
            {
                campaign_id = 1, campaign_name = "Galradex meets Starfall", source_game_id = 7, destination_game_id = 12,
                banner_url = server.Image(1200, 600), game_url = "https://games.example/starfall",
                mobile_url = "https://games.example/starfall.apk", mobile_bundle = "com.example.starfall"
            });
            server.Campaigns.Add(new CrossPromoServer.Campaign { campaign_id = 2, campaign_name = "Mooncraft meets Galradex", source_game_id = 5, destination_game_id = 7 });
            server.StoredCampaigns.Add(new Dictionary<string, string>
            {
                ["game_id"] = "7", ["player_id"] = "player-1", ["campaign_id"] = "2", ["token"] = "click-42",
                ["source_mobile_url"] = "https://games.example/mooncraft.apk", ["source_mobile_bundle"] = "com.example.mooncraft"
            });
            server.Tasks.Add(new CrossPromoServer.Task { player_id = "player-1", game_id = 7, campaign_id = 1, task_key = "play_starfall", status = 1 });
            server.Tasks.Add(new CrossPromoServer.Task { player_id = "player-1", game_id = 5, campaign_id = 2, task_key = "reach_level_5", banner_url = server.Image(1000, 500) });
            server.Tasks.Add(new CrossPromoServer.Task { player_id = "player-1", game_id = 5, campaign_id = 2, task_key = "win_3_battles" });
            server.Reminders.Add(new CrossPromoServer.Remind { player_id = "player-1", game_id = 7, name = "Reach level 5", end_date = "2030-06-30 18:00:00" });
        }
        var user = Setting("CROSSPROMO_USER", "player-1");
        if (user != "")
            SdkPlugin.loginInfo = new LoginInfo { userId = user };
        UnityEngine.Object.FindObjectOfType<CrossPromoInitializer>().Initialize(url, Setting("CROSSPROMO_TOKEN", "demo-token"),
            Setting("CROSSPROMO_GAME_ID", "7"), Setting("CROSSPROMO_TASK_KEY", "reach_level_5"));
        return server;
    }

    /// <summary>A hidden panel: inactive, alpha 0.</summary>
    static CanvasGroup PromoPanel(Transform parent, string name, params Type[] components)
    {
        var panel = new GameObject(name, components);
        panel.transform.SetParent(parent, false);
        panel.SetActive(false);
        var group = panel.AddComponent<CanvasGroup>();
        group.alpha = 0;
        return group;
    }

    /// <summary>A sized parent for a banner image.</summary>
    static Transform PromoFrame(Transform parent, string name, float width, float height)
    {
        var frame = (RectTransform)Child(parent, name).transform;
        frame.sizeDelta = new Vector2(width, height);
        return frame;
    }
}
