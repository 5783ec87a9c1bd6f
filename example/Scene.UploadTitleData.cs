// The upload-title-data panel, and the PlayFab titles (ids and secret keys) that the stand-in holds.
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static partial class Scene
{
    public static UploadTitleDataPanel AddUploadTitleData(Transform canvas)
    {
        PlayFabAdminAPI.SecretKeys["GDX-DEV"] = "dev-secret";
        PlayFabAdminAPI.SecretKeys["GDX-STABLE"] = "stable-secret";
        PlayFabAdminAPI.SecretKeys["GDX-LIVE"] = "live-secret";

        var panel = Child(canvas, "UploadTitleDataPanel").AddComponent<UploadTitleDataPanel>();
        Set(panel, "m_titleIdDev", "GDX-DEV");
        Set(panel, "m_titleIdStable", "GDX-STABLE");
        Set(panel, "m_titleIdLive", "GDX-LIVE");

        var keys = Child(panel.transform, "Panel_Keys");
        keys.AddComponent<CanvasGroup>();
        foreach (var name in new[] { "KeyDevIF", "KeyStableIF", "KeyLiveIF" })
            Child(keys.transform, name).AddComponent<TMP_InputField>();
        Child(keys.transform, "SaveKeysButton").AddComponent<Button>().onClick.AddListener(panel.SaveKeys);

        var buttonsPanel = Child(panel.transform, "Panel_Buttons");
        buttonsPanel.AddComponent<CanvasGroup>();
        var buttons = Child(buttonsPanel.transform, "Buttons");
        buttons.AddComponent<CanvasGroup>();
        Child(buttons.transform, "UploadDevButton").AddComponent<Button>().onClick.AddListener(panel.UploadToDev);
        Child(buttons.transform, "UploadStableButton").AddComponent<Button>().onClick.AddListener(panel.UploadToStable);
        Child(buttons.transform, "UploadLiveButton").AddComponent<Button>().onClick.AddListener(panel.UploadToLive);
        return panel;
    }
}
