// Stand-in for the PlayFab SDK's request and result models: the members the parts use.
using System;
using System.Collections.Generic;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Unknown = 1, ConnectionError = 2, Success = 0, InvalidParams = 1000, AccountNotFound = 1001,
        InsufficientFunds = 1059, ItemNotFound = 1047, InternalServerError = 1110, NotAuthenticated = 1074,
        ServiceUnavailable = 1123, DownstreamServiceUnavailable = 1127, CloudScriptNotFound = 1211,
        NotAuthorized = 1089, InvalidTitleId = 1005, CloudScriptAPIRequestError = 1366
    }

    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public string GenerateErrorReport()
        {
            var report = ErrorMessage ?? Error.ToString();
            if (ErrorDetails != null)
                foreach (var pair in ErrorDetails)
                    report += "\n" + pair.Key + ": " + string.Join(", ", pair.Value);
            return report;
        }

        public override string ToString() => $"PlayFabError({Error}, {ErrorMessage}, {HttpCode} {HttpStatus})";
    }

    public static class PlayFabSettings
    {
        public static string TitleId { get; set; }
        public static string DeveloperSecretKey { get; set; }
    }
}

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon { }
    public class PlayFabResultCommon { public object CustomData; }
}

namespace PlayFab.ClientModels
{
    using PlayFab.SharedModels;

    public class EntityKey { public string Id; public string Type; }
    public class EntityTokenResponse { public EntityKey Entity; public string EntityToken; public DateTime? TokenExpiration; }

    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public string TitleId; public string CustomId; public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId; public string SessionTicket; public bool NewlyCreated; public DateTime? LastLoginTime;
        public EntityTokenResponse EntityToken; public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserAccountInfo; public bool GetUserData; public bool GetTitleData; public bool GetUserVirtualCurrency;
        public List<string> UserDataKeys; public List<string> TitleDataKeys;
    }

    public class GetPlayerCombinedInfoRequest : PlayFabRequestCommon { public GetPlayerCombinedInfoRequestParams InfoRequestParameters; public string PlayFabId; }
    public class GetPlayerCombinedInfoResult : PlayFabResultCommon { public string PlayFabId; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo; public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, string> TitleData; public Dictionary<string, int> UserVirtualCurrency;
    }

    public class UserAccountInfo { public string PlayFabId; public DateTime Created; public UserTitleInfo TitleInfo; public UserCustomIdInfo CustomIdInfo; }
    public class UserTitleInfo { public DateTime Created; public DateTime? FirstLogin; public DateTime? LastLogin; public string DisplayName; }
    public class UserCustomIdInfo { public string CustomId; }

    public enum UserDataPermission { Private, Public }

    public class UserDataRecord { public string Value; public DateTime LastUpdated; public UserDataPermission? Permission; }

    public enum CloudScriptRevisionOption { Live, Latest, Specific }

    public class ExecuteCloudScriptRequest : PlayFabRequestCommon
    {
        public string FunctionName; public object FunctionParameter; public bool? GeneratePlayStreamEvent;
        public CloudScriptRevisionOption? RevisionSelection; public int? SpecificRevision;
    }

    public class ScriptExecutionError { public string Error; public string Message; public string StackTrace; }
    public class LogStatement { public string Level; public string Message; public object Data; }

    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        public string FunctionName; public object FunctionResult; public ScriptExecutionError Error;
        public List<LogStatement> Logs; public int Revision; public double ExecutionTimeSeconds;
    }

    public class GetTimeRequest : PlayFabRequestCommon { }
    public class GetTimeResult : PlayFabResultCommon { public DateTime Time; }

    public class GetTitleNewsRequest : PlayFabRequestCommon { public int? Count; }
    public class TitleNewsItem { public string NewsId; public string Title; public string Body; public DateTime Timestamp; }
    public class GetTitleNewsResult : PlayFabResultCommon { public List<TitleNewsItem> News; }

    public class PurchaseItemRequest : PlayFabRequestCommon
    {
        public string CatalogVersion; public string ItemId; public int Price; public string VirtualCurrency; public string StoreId;
    }

    public class ItemInstance
    {
        public string ItemId; public string ItemInstanceId; public string ItemClass; public string CatalogVersion;
        public List<string> BundleContents; public int? RemainingUses; public int? UsesIncrementedBy;
        public string DisplayName; public uint UnitPrice; public string UnitCurrency;
    }

    public class PurchaseItemResult : PlayFabResultCommon { public List<ItemInstance> Items; }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data; public List<string> KeysToRemove; public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult : PlayFabResultCommon { public uint DataVersion; }

    public class WriteClientPlayerEventRequest : PlayFabRequestCommon
    {
        public Dictionary<string, object> Body; public string EventName; public DateTime? Timestamp;
    }

    public class WriteEventResponse : PlayFabResultCommon { public string EventId; }
}

namespace PlayFab.EventsModels
{
    using PlayFab.SharedModels;

    public class EntityKey { public string Id; public string Type; }

    public class EventContents
    {
        public EntityKey Entity; public string EventNamespace; public string Name; public string PayloadJSON;
        public object Payload; public DateTime? OriginalTimestamp;
    }

    public class WriteEventsRequest : PlayFabRequestCommon { public List<EventContents> Events; }
    public class WriteEventsResponse : PlayFabResultCommon { public List<string> AssignedEventIds; }
}

namespace PlayFab.AdminModels
{
    using PlayFab.SharedModels;

    public class SetTitleDataRequest : PlayFabRequestCommon { public string Key; public string Value; }
    public class SetTitleDataResult : PlayFabResultCommon { }
}
