using UnityEngine;
using UnityEngine.UI;
using Lansavia.Unity.CrossPromo;

public class CrossPromoInitializer : MonoBehaviour
{
    public static CrossPromoInitializer Instance { get; private set; }
    public CrossPromo Script;

    private string m_taskKey;

    /// <summary>
    /// Initialize the Cross-promo system
    /// </summary>
    /// <param name="taskKey">the key sent to the platform to mark the task as achieved.</param>
    public void Initialize(string apiUrl, string projektToken, string gameId, string taskKey)
    {
        // Set on each call rather than in Awake, so Instance stays null until Initialize runs and
        // a later call replaces the earlier one.
        Instance = this;
        m_taskKey = taskKey;


        // These fields must be set before Script.Initialize below.
        Script.APIUrl = apiUrl;
        Script.APIToken = projektToken;
        Script.gameID = gameId;

        Script.Initialize();
        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(Script.gameObject);
    }

    public void AchieveTask()
    {
        // Uses the key stored by Initialize, so call that first.
        Script.AchieveTask(m_taskKey);
    }
}
