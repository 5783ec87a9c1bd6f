/*
 * Drives a cross-promotion overlay. Once a player id is available, it builds a RestAPI client and
 * chains requests: campaign info, then the record call, then the banner, and it shows the results
 * as fading canvas groups. The record response decides which tasks get confirmed and which mission
 * reminders appear, and the banner response decides whether a banner click launches another game.
 * AchieveTask is the host game's entry point after initialization and shows either a banner image
 * or a text box. The click handlers wired in Awake read the shared state: the two stored
 * CampaignInfo values, the launch flag and the one-click guards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Lansavia.Unity.CrossPromo
{
    public class CrossPromo : MonoBehaviour
    {
        public string APIUrl;
        public string APIToken;
        public string gameID;

        /// <summary>
        /// When set, Awake calls Initialize itself; otherwise the host must call Initialize before
        /// AchieveTask does anything.
        /// </summary>
        public bool initializeOnStartup;

        /// <summary>
        /// Passed to SizeToParent, where the image fills 1 - padding of the parent, so 0.1 leaves a
        /// 90% fit.
        /// </summary>
        public float bannerPadding;
        /// <summary>
        /// Shared dimmed backdrop behind both banner modals; clicking it closes both of them.
        /// </summary>
        public CanvasGroup glassPane;
        public CanvasGroup banner;
        public Button bannerClose;

        public CanvasGroup archieveTask;
        public Button archieveTaskReturn;
        public Button archieveTaskClose;

        public CanvasGroup archieveTaskBanner;
        public Button archieveTaskBannerClose;

        public CanvasGroup missionReminder;
        public Text missionReminderText;
        public Button missionReminderClose;

        private string playerId;
        private RestAPI restAPI;
        /// <summary>
        /// Overwritten by each Record pass with whatever GetCampaignInfo returned.
        /// </summary>
        private CampaignInfo campaignInfo;
        /// <summary>
        /// Campaign behind the banner on screen; it is kept only when the banner response code is 1
        /// and is cleared after the launch.
        /// </summary>
        private CampaignInfo bannerCampaignInfo;
        private bool initialized = false;
        /// <summary>
        /// True only while the shown banner came with code 1, and it decides whether OnBannerClick
        /// launches anything.
        /// </summary>
        private bool shouldLaunchGame = false;

        /// <summary>
        /// One-click guards, reset each time AchieveTask shows the box or the banner, so a second
        /// click during the fade cannot launch twice.
        /// </summary>
        private bool taskArchievedBoxClicked = false;
        private bool taskArchievedBannerClicked = false;

        /// <summary>
        /// Retries left for Initialize; the post-decrement check allows five retries after the
        /// first failure, six attempts in all, one second apart.
        /// </summary>
        private int initializeTryCounter = 5;

        /// <summary>
        /// Does nothing before Initialize succeeds. On a 200 response, a task with a banner_url
        /// shows that image as a modal over the glass pane; otherwise the text box fades in and
        /// closes itself after 15 seconds.
        /// </summary>
        public void AchieveTask(string taskKey)
        {
            if (initialized)
            {
                StartCoroutine(restAPI.AchieveTask(taskKey, (RestApiResponse<Task> response) =>
                {
                    if (response.status == 200)
                    {
                        if (response.data.banner_url != null)
                        {
                            taskArchievedBannerClicked = false;
                            StartCoroutine(restAPI.GetImage(response.data.banner_url, (Texture2D texture) =>
                            {
                                RawImage image = archieveTaskBanner.GetComponent<RawImage>();
                                image.texture = texture;
                                image.SizeToParent(bannerPadding);
                                glassPane.gameObject.SetActive(true);
                                StartCoroutine(FadeIn(archieveTaskBanner));
                            }));
                        }
                        else
                        {
                            taskArchievedBoxClicked = false;
                            StartCoroutine(FadeIn(archieveTask));
                            // Invoke finds the method by its name string, so renaming
                            // CloseTaskArchievedBox silently stops the auto-close.
                            Invoke("CloseTaskArchievedBox", 15f);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Needs a Button on glassPane and on each close or return control, and an EventTrigger on
        /// banner and archieveTaskBanner, whose RawImage panels take clicks through added
        /// PointerClick entries.
        /// </summary>
        private void Awake()
        {
            glassPane.GetComponent<Button>().onClick.AddListener(OnGlassPaneClicked);
            bannerClose.GetComponent<Button>().onClick.AddListener(CloseBanner);
            archieveTaskReturn.GetComponent<Button>().onClick.AddListener(OnTaskArchievedBoxClick);
            archieveTaskClose.GetComponent<Button>().onClick.AddListener(CloseTaskArchievedBox);
            archieveTaskBannerClose.GetComponent<Button>().onClick.AddListener(CloseTaskArchievedBanner);
            missionReminderClose.GetComponent<Button>().onClick.AddListener(CloseReminderBox);

            var bannerClick = new EventTrigger.Entry();
            bannerClick.eventID = EventTriggerType.PointerClick;
            bannerClick.callback = new EventTrigger.TriggerEvent();
            bannerClick.callback.AddListener(OnBannerClick);
            banner.GetComponent<EventTrigger>().triggers.Add(bannerClick);

            var taskBannerClick = new EventTrigger.Entry();
            taskBannerClick.eventID = EventTriggerType.PointerClick;
            taskBannerClick.callback = new EventTrigger.TriggerEvent();
            taskBannerClick.callback.AddListener(OnTaskArchievedBannerClick);
            archieveTaskBanner.GetComponent<EventTrigger>().triggers.Add(taskBannerClick);

            if (initializeOnStartup) {
                Initialize();
            }
        }

        /// <summary>
        /// Reads the player id from SdkPlugin's login info; any exception, including a null id,
        /// schedules another attempt one second later.
        /// </summary>
        public void Initialize() {
            try {   
                playerId = SdkPlugin.loginInfo.userId;
                if (playerId == null)
                    throw new System.NullReferenceException("playerId is null");
                    
                restAPI = new RestAPI(APIUrl, APIToken, gameID, playerId);
                MakeRequests();
                // Set as soon as the requests are started, not when they finish, so AchieveTask
                // may run while they are still pending.
                initialized = true;
                
            } catch(System.Exception e) {
                Debug.Log("CrossPromo: " + e.Message);
                if (initializeTryCounter-- > 0)
                    Invoke("Initialize", 1f);
            }
        }

        /// <summary>
        /// Runs after campaign info and the record call complete. Finished tasks (status 1) that
        /// are not yet rewarded (reward_received 0) are confirmed. Reminders are shown whenever
        /// data carries them, even when status is not 200, and the banner request always follows.
        /// </summary>
        private void MakeRequests()
        {
            Record((RestApiResponse<Tasks> response) =>
            {
                if (response.status == 200)
                {
                    if (response.data != null && response.data.tasks != null && response.data.tasks.Length > 0)
                    {
                        foreach (Task task in response.data.tasks)
                        {
                            if (task.status == 1 && task.reward_received == 0)
                            {
                                ConfirmTask(task.task_key);
                            }
                        }
                    }
                }
                else
                {
                    Debug.Log("CrossPromo Record Status: " + response.status + ", " + response.message);
                }
                if (response.data != null && response.data.remind != null && response.data.remind.Length > 0)
                {
                    foreach (Remind mission in response.data.remind)
                    {
                        // Every reminder writes the same text box, so when there are several, only
                        // the last one's text stays visible.
                        ShowReminder(mission);
                    }
                }
                ShowBannerModal();
            });
        }

        /// <summary>
        /// Adds deltaTime to alpha each frame, so a fade from 0 takes about one second; it never
        /// resets alpha, which is why the close methods set it back to 0.
        /// </summary>
        private IEnumerator FadeIn(CanvasGroup canvasGroup)
        {
            canvasGroup.gameObject.SetActive(true);

            var time = 1f;
            while (canvasGroup.alpha < 1)
            {
                canvasGroup.alpha += Time.deltaTime / time;
                yield return null;
            }
        }

        /// <summary>
        /// Takes about half a second from full alpha, then deactivates the object and pins alpha at
        /// 0 for the next FadeIn.
        /// </summary>
        private IEnumerator FadeOut(CanvasGroup canvasGroup)
        {
            var time = .5f;
            while (canvasGroup.alpha > 0)
            {
                canvasGroup.alpha -= Time.deltaTime / time;
                yield return null;
            }
            canvasGroup.gameObject.SetActive(false);
            canvasGroup.alpha = 0;
        }

        /// <summary>
        /// First step of the chain: campaign info is fetched and stored before SaveRecord posts the
        /// record. If that request hits a network error, GetCampaignInfo never calls back and
        /// nothing further in MakeRequests runs.
        /// </summary>
        private void Record(System.Action<RestApiResponse<Tasks>> callback = null)
        {
            StartCoroutine(restAPI.GetCampaignInfo((RestApiResponse<CampaignInfo> response) => {
                campaignInfo = response.data;
                SaveRecord(callback);
            }));
        }

        private void SaveRecord(System.Action<RestApiResponse<Tasks>> callback = null)
        {
            string campaignId = "";
            string clickToken = "";
            // The campaign id and token are sent only when both are present; otherwise both fields
            // are posted as empty strings.
            if (campaignInfo != null && campaignInfo.campaign_id != 0 && campaignInfo.token != null) {
                Debug.Log("CrossPromo Campaign info found (Record):" + campaignInfo.campaign_name);
                campaignId = campaignInfo.campaign_id.ToString();
                clickToken = campaignInfo.token;
            }
            StartCoroutine(restAPI.Record(campaignId, clickToken, (RestApiResponse<Tasks> response) =>
            {
                if (callback != null)
                    callback(response);
            }));
        }

        private void CloseTaskArchievedBox()
        {
            StartCoroutine(FadeOut(archieveTask));
        }

        /// <summary>
        /// Return button: after closing the box, it sends the player to the game that the stored
        /// campaign came from.
        /// </summary>
        private void OnTaskArchievedBoxClick()
        {
            if (taskArchievedBoxClicked)
                return;
            taskArchievedBoxClicked = true;
            CloseTaskArchievedBox();
            LaunchOriginalGame();
        }

        private void OnTaskArchievedBannerClick(BaseEventData eventData)
        {
            if (taskArchievedBannerClicked)
                return;
            taskArchievedBannerClicked = true;
            CloseTaskArchievedBanner();
            LaunchOriginalGame();
        }

        /// <summary>
        /// Uses the campaign info that Record loaded, the one that brought the player here.
        /// </summary>
        private void LaunchOriginalGame() {
            Debug.Log("CrossPromo Launching original game!");
            LaunchHelper.LaunchGame(campaignInfo.source_mobile_bundle, campaignInfo.source_mobile_url, campaignInfo.source_game_url, campaignInfo.target);
        }

        /// <summary>
        /// Hides at once without fading and resets alpha so the next FadeIn starts from
        /// transparent.
        /// </summary>
        private void CloseTaskArchievedBanner()
        {
            glassPane.gameObject.SetActive(false);
            archieveTaskBanner.gameObject.SetActive(false);
            archieveTaskBanner.alpha = 0;
        }

        /// <summary>
        /// Passes no callback, so the outcome shows up only in RestAPI's log line.
        /// </summary>
        private void ConfirmTask(string taskKey)
        {
            StartCoroutine(restAPI.ConfirmTask(taskKey, null));
        }

        private void ShowReminder(Remind mission)
        {
            // end_date is parsed by the current culture's rules, marked as UTC without any
            // conversion, and then shown in the device's local time.
            DateTime utcDateFromServer = DateTime.SpecifyKind(DateTime.Parse(mission.end_date), DateTimeKind.Utc);
            missionReminderText.text = "Complete until <b>" + utcDateFromServer.ToLocalTime() + "</b> the mission: <b>" + mission.name + "</b> to win the cross promo reward!";
            StartCoroutine(FadeIn(missionReminder));
            Invoke("CloseReminderBox", 15f);
        }

        private void CloseReminderBox()
        {
            StartCoroutine(FadeOut(missionReminder));
        }

        /// <summary>
        /// The banner appears whenever GetBanner gets status 200 and its image loads; response code
        /// 1 also makes a click launch the promoted game.
        /// </summary>
        private void ShowBannerModal(System.Action<RestApiResponse<CampaignInfo>> callback = null)
        {
            StartCoroutine(restAPI.GetBanner((RestApiResponse<CampaignInfo> response, Texture2D texture) =>
            {
                if (response.code == 1) {
                    shouldLaunchGame = true;
                    bannerCampaignInfo = response.data;
                } else {
                    shouldLaunchGame = false;
                }
                RawImage image = banner.GetComponent<RawImage>();
                image.texture = texture;
                image.SizeToParent(bannerPadding);
                glassPane.gameObject.SetActive(true);
                StartCoroutine(FadeIn(banner));
            }));
        }

        private void CloseBanner()
        {
            glassPane.gameObject.SetActive(false);
            banner.gameObject.SetActive(false);
            banner.alpha = 0;
        }

        /// <summary>
        /// Closes first, so a banner that does not launch is simply dismissed. For code-1 banners
        /// the campaign is stored on the server, and the launch happens only in StoreCampaignInfo's
        /// callback, which fires only on status 200.
        /// </summary>
        private void OnBannerClick(BaseEventData eventData)
        {
            CloseBanner();
            if (shouldLaunchGame == false) {
                return;
            }

            StartCoroutine(restAPI.StoreCampaignInfo(bannerCampaignInfo, (RestApiResponse<CampaignInfo> response) =>
            {
                Debug.Log("CrossPromo Launching game!");
                LaunchHelper.LaunchGame(bannerCampaignInfo.mobile_bundle, bannerCampaignInfo.mobile_url, bannerCampaignInfo.game_url, bannerCampaignInfo.target);
                bannerCampaignInfo = null;
            }));
        }

        /// <summary>
        /// Both banner modals share the glass pane, so a click outside either one closes whichever
        /// is open.
        /// </summary>
        private void OnGlassPaneClicked()
        {
            CloseBanner();
            CloseTaskArchievedBanner();
        }
    }
}
