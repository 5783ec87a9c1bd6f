// The networking UI: the connection-error panel (its Retry and Quit buttons call the view model's
// bound methods and the Retry button follows RetryButtonEnabled, as UnityWeld's views do) and the
// panel that blocks the UI while requests run.
using Galradex.Networking.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;

static partial class Scene
{
    public static ConnectionErrorPanelViewModel AddNetworkingPanels(Transform canvas)
    {
        Child(canvas, "BlockUIPanel").AddComponent<BlockUIPanel>();
        var panel = Child(canvas, "ConnectionErrorPanel").AddComponent<ConnectionErrorPanelViewModel>();
        panel.gameObject.AddComponent<CanvasGroup>();
        Set(panel, "m_subscribeConnectionLost", true);
        Set(panel, "m_subscribeMultiSessionDetected", true);

        var retry = Child(panel.transform, "RetryButton").AddComponent<Button>();
        retry.onClick.AddListener(() => BoundView.Click(panel, "OnClick_Retry"));
        retry.interactable = panel.RetryButtonEnabled;
        panel.PropertyChanged += (sender, e) =>
        {
            retry.interactable = (bool)BoundView.Read(panel, e.PropertyName);
            System.Console.WriteLine("(RetryButton " + (retry.interactable ? "enabled)" : "disabled)"));
        };
        Child(panel.transform, "QuitButton").AddComponent<Button>().onClick.AddListener(() => BoundView.Click(panel, "OnClick_Quit"));
        return panel;
    }
}
