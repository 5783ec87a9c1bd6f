// Stand-in for the PlayFab SDK's admin API: title data kept per title id, behind its secret key.
// The titles and their secret keys are the stand-in's data (the host or a test sets them); a call
// acts for PlayFabSettings' title and secret key, as the SDK does, and answers on a later frame.
using System;
using System.Collections.Generic;
using PlayFab.AdminModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabAdminAPI
    {
        /// <summary>Each title's secret key, by title id.</summary>
        public static readonly Dictionary<string, string> SecretKeys = new Dictionary<string, string>();

        /// <summary>Each title's data, by title id.</summary>
        public static readonly Dictionary<string, Dictionary<string, string>> TitleData = new Dictionary<string, Dictionary<string, string>>();

        public static void SetTitleData(SetTitleDataRequest request, Action<SetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            string titleId = PlayFabSettings.TitleId ?? "", secretKey = PlayFabSettings.DeveloperSecretKey;
            EngineHost.Post(() =>
            {
                if (!SecretKeys.TryGetValue(titleId, out var key))
                    errorCallback?.Invoke(new PlayFabError { HttpCode = 400, HttpStatus = "BadRequest", Error = PlayFabErrorCode.InvalidTitleId, ErrorMessage = "Unknown title " + titleId });
                else if (key != secretKey)
                    errorCallback?.Invoke(new PlayFabError { HttpCode = 401, HttpStatus = "Unauthorized", Error = PlayFabErrorCode.NotAuthorized, ErrorMessage = "Wrong secret key for title " + titleId });
                else
                {
                    if (!TitleData.TryGetValue(titleId, out var data))
                        TitleData[titleId] = data = new Dictionary<string, string>();
                    data[request.Key] = request.Value;
                    resultCallback?.Invoke(new SetTitleDataResult());
                }
            });
        }
    }
}
