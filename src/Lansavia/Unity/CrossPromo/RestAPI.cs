/*
 * Wraps the cross-promo backend as Unity coroutines. Each method builds an endpoint from apiUrl, a
 * path constant and the token query parameter, then sends a GET or a form POST. It parses the JSON
 * body with JsonUtility into RestApiResponse and hands the result to a callback, so callers must
 * run it with StartCoroutine. GetBanner chains into GetImage so the banner data and its texture
 * arrive together. The four constructor values stay fixed for the client's life.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;

namespace Lansavia.Unity.CrossPromo {

    #region Class RestAPI

    public class RestAPI
    {
        /// <summary>
        /// Paths are appended to apiUrl with no separator, so apiUrl must end with '/': a base
        /// ending in 'api/' plus RECORD_PATH gives 'api/promotion?token=…'.
        /// </summary>
        public static readonly string BANNER_PATH  = "banner";
        public static readonly string RECORD_PATH  = "promotion"; 
        public static readonly string GET_CAMPAIGN_INFO_PATH  = "campaign-info"; 
        public static readonly string STORE_CAMPAIGN_INFO_PATH  = "campaign-info/create"; 
        /// <summary>
        /// The task paths end in '/', which gives 'task/confirm/?token=…' once the query is added.
        /// </summary>
        public static readonly string TASK_CONFIRM_PATH = "task/confirm/";
        public static readonly string TASK_ACHIEVE_PATH = "task/achieve/";
        /// <summary>
        /// Every endpoint starts its query with this, so any further GET parameters are joined with
        /// '&amp;'.
        /// </summary>
        public static readonly string TOKEN_QUERY_PARAM = "?token="; 

        private string apiUrl;
        private string token;
        private string gameId;
        private string playerId;

        /// <summary>
        /// Values are stored as given; the GET methods concatenate them into the URL without
        /// escaping.
        /// </summary>
        public RestAPI(string apiUrl, string token, string gameId, string playerId)
        {
            this.apiUrl = apiUrl;
            this.token = token;
            this.gameId = gameId;
            this.playerId = playerId;
        }

        /// <summary>
        /// Save campaign clicker record and also notify an original game that its campaign converted to new one.
        /// </summary>
        /// <param name="campaignId">Campaign id</param>
        /// <param name="clickToken">Campaign token that generated from backend</param>
        /// <param name="callback">callback function to return Tasks object.</param>
        public IEnumerator Record(string campaignId, string clickToken, System.Action<RestApiResponse<Tasks>> callback)
        {
            string endpoint = apiUrl + RECORD_PATH + TOKEN_QUERY_PARAM + token;
            // The logged URL leaves out the token query.
            Debug.Log("CrossPromo Record: " + apiUrl + RECORD_PATH);

            WWWForm form = new WWWForm();
            form.AddField("login_game_id", gameId);
            form.AddField("player_id", playerId);
            form.AddField("campaign_id", campaignId);
            form.AddField("click_token", clickToken);

            UnityWebRequest www = UnityWebRequest.Post(endpoint, form);
            yield return www.SendWebRequest();

            // Only network-level failures are caught here. The body of an HTTP error status is
            // still parsed, so the status inside the JSON decides what callers see. On a network
            // error the callback is never called.
            if(www.isNetworkError)
            {
                Debug.Log (www.error);
            }
            else
            {
                RestApiResponse<Tasks> response = JsonUtility.FromJson<RestApiResponse<Tasks>>(www.downloadHandler.text);
                Debug.Log("CrossPromo Record Response status: " + response.status);
                if (callback != null)
                    callback(response);

            }
            // Runs after both branches to release the request's native resources.
            www.Dispose();
        }

        /// <summary>
        ///  Confirm task after notifying player that original game has completed task of new campaign game
        /// </summary>
        /// <param name="taskKey">Task key that provided on a task object</param>
        /// <param name="callback">callback function to return string message.</param>
        public IEnumerator ConfirmTask(string taskKey, System.Action<RestApiResponse<string>> callback)
        {
            string endpoint = apiUrl + TASK_CONFIRM_PATH + TOKEN_QUERY_PARAM + token;
            Debug.Log("CrossPromo ConfirmTask: " + apiUrl + TASK_CONFIRM_PATH);

            WWWForm form = new WWWForm();
            form.AddField("login_game_id", gameId);
            form.AddField("player_id", playerId);
            form.AddField("key", taskKey);

            UnityWebRequest www = UnityWebRequest.Post(endpoint, form);
            yield return www.SendWebRequest();

            if(www.isNetworkError)
            {
                Debug.Log (www.error);
            }
            else
            {
                // The data is read as a string; CrossPromo passes a null callback, so the parsed
                // result only reaches the log.
                RestApiResponse<string> response = JsonUtility.FromJson<RestApiResponse<string>>(www.downloadHandler.text);
                Debug.Log("CrossPromo TaskConfirm Response status: " + response.status);
                if (callback != null)
                    callback(response);
            }
            www.Dispose();
        }

        /// <summary>
        /// Get promotion banner
        /// </summary>
        /// <param name="callback">callback returns RestApiResponse object with CampaignInfo type and Texture2D type</param>
        public IEnumerator GetBanner(System.Action<RestApiResponse<CampaignInfo>, Texture2D> callback)
        {
            // The player and game ids follow the token in the query string.
            string endpoint = apiUrl + BANNER_PATH + TOKEN_QUERY_PARAM + token + "&playerId=" + playerId + "&gameId=" + gameId;
            Debug.Log("CrossPromo GetBanner: " + apiUrl + BANNER_PATH + "?playerId=" + playerId + "&gameId=" + gameId);

            UnityWebRequest www = UnityWebRequest.Get(endpoint);
            yield return www.SendWebRequest();

            if(www.isNetworkError)
            {
                Debug.Log (www.error);
            }
            else
            {
                RestApiResponse<CampaignInfo> response = JsonUtility.FromJson<RestApiResponse<CampaignInfo>>(www.downloadHandler.text);
                Debug.Log("CrossPromo GetBanner Response status: " + response.status + "\nText: " + www.downloadHandler.text);
                // The texture request runs inside this coroutine, so the callback fires only when
                // status is 200 and the image downloads; otherwise the caller gets nothing.
                if (response.status == 200)
                    yield return GetImage(response.data.banner_url, (Texture2D texture) => {
                        // callback is invoked without a null check, so a callback is required
                        // here.
                        callback(response, texture);
                    });
            }
            www.Dispose();
        }

        /// <summary>
        /// Get image with given url
        /// </summary>
        /// <param name="banner_url">target url</param>
        /// <param name="callback">callback returns Texture2D object</param>
        public IEnumerator GetImage(string banner_url, System.Action<Texture2D> callback)
        {
            UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(banner_url);
            yield return imageRequest.SendWebRequest();
            // Unlike the JSON calls, this also treats HTTP errors as failures and then skips the
            // callback.
            if(imageRequest.isNetworkError || imageRequest.isHttpError)
            {
                Debug.Log (imageRequest.error);
            }
            else
            {
                // The cast holds because UnityWebRequestTexture.GetTexture installs a
                // DownloadHandlerTexture.
                callback(((DownloadHandlerTexture)imageRequest.downloadHandler).texture);
            }
            imageRequest.Dispose();
        }

        /// <summary>
        /// Indicate that player has achieved crosspromo campaign and this function takes campaign key as parameter
        /// </summary>
        /// <param name="taskKey">Task key that provided on a task object</param>
        /// <param name="callback">callback returns RestApiResponse object with Task type</param>
        public IEnumerator AchieveTask(string taskKey, System.Action<RestApiResponse<Task>> callback)
        {
            // Uses the same form as ConfirmTask with a different path; the Task reply's banner_url
            // decides whether CrossPromo shows a banner or the text box.
            string endpoint = apiUrl + TASK_ACHIEVE_PATH + TOKEN_QUERY_PARAM + token;

            WWWForm form = new WWWForm();
            form.AddField("login_game_id", gameId);
            form.AddField("player_id", playerId);
            form.AddField("key", taskKey);

            UnityWebRequest www = UnityWebRequest.Post(endpoint, form);
            yield return www.SendWebRequest();

            if(www.isNetworkError)
            {
                Debug.Log (www.error);
            }
            else
            {
                RestApiResponse<Task> response = JsonUtility.FromJson<RestApiResponse<Task>>(www.downloadHandler.text);
                Debug.Log("CrossPromo TaskAchieve Response status: " + response.status);
                if (callback != null)
                    callback(response);

            }
            www.Dispose();
        }

        /// <summary>
        /// The callback is required and is called for any response that is not a network failure.
        /// </summary>
        public IEnumerator GetCampaignInfo(System.Action<RestApiResponse<CampaignInfo>> callback)
        {
            string endpoint = apiUrl + GET_CAMPAIGN_INFO_PATH + TOKEN_QUERY_PARAM + token + "&playerId=" + playerId + "&gameId=" + gameId;
            Debug.Log("CrossPromo GetCampaignInfo: " + apiUrl + GET_CAMPAIGN_INFO_PATH + "?playerId=" + playerId + "&gameId=" + gameId);

            UnityWebRequest www = UnityWebRequest.Get(endpoint);
            yield return www.SendWebRequest();

            if(www.isNetworkError)
            {
                Debug.Log (www.error);
            }
            else
            {
                RestApiResponse<CampaignInfo> response = JsonUtility.FromJson<RestApiResponse<CampaignInfo>>(www.downloadHandler.text);
                Debug.Log("CrossPromo GetCampaignInfo Response status: " + response.status + "\nText: " + www.downloadHandler.text);
                callback(response);
            }
            www.Dispose();
        }

        /// <summary>
        /// Posts the banner campaign, with destination_game_id sent as game_id, plus its token and
        /// the source_* fields.
        /// </summary>
        public IEnumerator StoreCampaignInfo(CampaignInfo campaignInfo, System.Action<RestApiResponse<CampaignInfo>> callback = null)
        {
            string endpoint = apiUrl + STORE_CAMPAIGN_INFO_PATH + TOKEN_QUERY_PARAM + token;
            Debug.Log("CrossPromo StoreCampaignInfo: " + apiUrl + STORE_CAMPAIGN_INFO_PATH);

            WWWForm form = new WWWForm();
            form.AddField("game_id", campaignInfo.destination_game_id.ToString());
            form.AddField("player_id", playerId);
            form.AddField("campaign_id", campaignInfo.campaign_id.ToString());
            form.AddField("token", campaignInfo.token);
            form.AddField("source_game_url", campaignInfo.source_game_url);
            form.AddField("source_mobile_url", campaignInfo.source_mobile_url);
            form.AddField("source_mobile_bundle", campaignInfo.source_mobile_bundle);

            UnityWebRequest www = UnityWebRequest.Post(endpoint, form);
            yield return www.SendWebRequest();

            if(www.isNetworkError)
            {
                Debug.Log (www.error);
            }
            else
            {
                RestApiResponse<CampaignInfo> response = JsonUtility.FromJson<RestApiResponse<CampaignInfo>>(www.downloadHandler.text);
                Debug.Log("CrossPromo StoreCampaignInfo Response status: " + response.status + "\nText: " + www.downloadHandler.text);
                // The callback runs only on status 200, and that is what gates the launch in
                // CrossPromo.OnBannerClick.
                if (response.status == 200 && callback != null)
                    callback(response);

            }
            www.Dispose();
        }
    }
    #endregion Class RestAPI
}
