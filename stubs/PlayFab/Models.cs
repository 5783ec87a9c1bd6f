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
        NotAuthorized = 1089, InvalidTitleId = 1005
    }

    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        /// <summary>
        /// This stub's report starts with the message, or with the error code when there is no
        /// message, and puts each detail key's messages on one line joined by commas; the SDK's
        /// report begins with the API endpoint, which this stub does not keep.
        /// </summary>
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

namespace PlayFab.ClientModels
{
    public class EntityKey { public string Id; public string Type; }
    public class EntityTokenResponse { public EntityKey Entity; }

    public class LoginWithCustomIDRequest
    {
        public string TitleId; public string CustomId; public bool? CreateAccount;
    }

    public class LoginResult
    {
        public string PlayFabId; public string SessionTicket; public bool NewlyCreated;
        public EntityTokenResponse EntityToken; public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoRequestParams { public bool GetUserAccountInfo; }
    public class GetPlayerCombinedInfoRequest { public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class GetPlayerCombinedInfoResult { public GetPlayerCombinedInfoResultPayload InfoResultPayload; }
    public class GetPlayerCombinedInfoResultPayload { public UserAccountInfo AccountInfo; }
    public class UserAccountInfo { public UserTitleInfo TitleInfo; }
    public class UserTitleInfo { public DateTime? FirstLogin; }

    public enum UserDataPermission { Private, Public }

    public class UserDataRecord { public string Value; public UserDataPermission? Permission; }

    public enum CloudScriptRevisionOption { Live, Latest, Specific }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName; public object FunctionParameter; public bool? GeneratePlayStreamEvent;
        public CloudScriptRevisionOption? RevisionSelection; public int? SpecificRevision;
    }

    public class ScriptExecutionError { public string Error; public string Message; public string StackTrace; }
    public class LogStatement { public string Level; public string Message; }

    public class ExecuteCloudScriptResult
    {
        public string FunctionName; public object FunctionResult; public ScriptExecutionError Error; public List<LogStatement> Logs;
    }

    public class GetTimeRequest { }
    public class GetTimeResult { public DateTime Time; }

    public class GetTitleNewsRequest { }
    public class TitleNewsItem { public string NewsId; public string Title; public string Body; public DateTime Timestamp; }
    public class GetTitleNewsResult { public List<TitleNewsItem> News; }

    public class PurchaseItemRequest { public string CatalogVersion; public string ItemId; public int Price; public string VirtualCurrency; }
    public class ItemInstance { public string ItemId; public List<string> BundleContents; public int? RemainingUses; }
    public class PurchaseItemResult { public List<ItemInstance> Items; }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data; public List<string> KeysToRemove; public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult { }

    public class WriteClientPlayerEventRequest { public Dictionary<string, object> Body; public string EventName; }
    public class WriteEventResponse { }
}

namespace PlayFab.EventsModels
{
    public class EntityKey { public string Id; public string Type; }

    /// <summary>An event as sent, or as the title keeps a player event (its Body in Payload).</summary>
    public class EventContents
    {
        public EntityKey Entity; public string EventNamespace; public string Name; public string PayloadJSON; public object Payload;
    }

    public class WriteEventsRequest { public List<EventContents> Events; }
    public class WriteEventsResponse { }
}

namespace PlayFab.AdminModels
{
    public class SetTitleDataRequest { public string Key; public string Value; }
    public class SetTitleDataResult { }
}
