// Stand-in for the PlayFab SDK's callback-style APIs: each call is answered in a later frame from
// the in-memory title (Title.cs), as the real SDK answers asynchronously.
using System;
using PlayFab.ClientModels;
using PlayFab.EventsModels;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        /// <summary>
        /// customData is ignored in this stub, while the PlayFab SDK hands it back on the result's
        /// CustomData; LoginWithCustomID also goes ahead here with no title id, where the SDK
        /// throws when neither the request nor PlayFabSettings sets one.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.Login(request), resultCallback, errorCallback);
        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.CombinedInfo(request), resultCallback, errorCallback);
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.ExecuteCloudScript(request), resultCallback, errorCallback);
        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.GetTime(), resultCallback, errorCallback);
        public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.GetTitleNews(request), resultCallback, errorCallback);
        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.PurchaseItem(request), resultCallback, errorCallback);
        public static void UpdateUserData(ClientModels.UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.UpdateUserData(request), resultCallback, errorCallback);
        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.WritePlayerEvent(request), resultCallback, errorCallback);
    }

    public static class PlayFabEventsAPI
    {
        public static void WriteTelemetryEvents(WriteEventsRequest request, Action<WriteEventsResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
            => PlayFabTitle.Answer(t => t.WriteTelemetryEvents(request), resultCallback, errorCallback);
    }
}
