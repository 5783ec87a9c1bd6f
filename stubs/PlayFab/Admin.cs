// Stand-in for the PlayFab SDK's admin API: title data kept per title id, behind its secret key.
using System;
using PlayFab.AdminModels;

namespace PlayFab
{
    public static class PlayFabAdminAPI
    {
        public static void SetTitleData(SetTitleDataRequest request, Action<SetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null) => throw new NotImplementedException();
    }
}
