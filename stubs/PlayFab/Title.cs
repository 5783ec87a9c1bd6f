// Stand-in for a PlayFab title (a game's server), kept in memory: accounts by custom id with their
// user data and virtual currency, the logged-in session, news, a catalog with prices,
// cloud-script functions registered by name and the event log. The host or a test sets its data
// through the plain members; the SDK stand-in (Api.cs) answers from it on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.EventsModels;
using UnityEngine;

namespace PlayFab
{
    public class PlayFabTitle
    {
        public class Account
        {
            public string PlayFabId, EntityId, SessionTicket;
            public DateTime Created;
            public bool LoggedInBefore;
            public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
        }

        /// <summary>A catalog item: bundles grant items, currency packs grant currency, consumables have uses.</summary>
        public class CatalogItem
        {
            public string ItemId;
            public Dictionary<string, int> Prices = new Dictionary<string, int>();
            public List<string> BundledItems;
            public Dictionary<string, int> BundledCurrencies;
            public int? Uses;
        }

        const string PlayerEntityType = "title_player_account";

        /// <summary>The title the SDK reaches; a test may put a fresh one here.</summary>
        public static PlayFabTitle Current = new PlayFabTitle();

        /// <summary>While set, every call answers ServiceUnavailable (HTTP 503).</summary>
        public bool Unreachable;
        public List<TitleNewsItem> News = new List<TitleNewsItem>();
        public Dictionary<string, CatalogItem> Catalog = new Dictionary<string, CatalogItem>();
        /// <summary>A function gets the call's FunctionParameter; what it returns is sent back as JSON.</summary>
        public Dictionary<string, Func<object, object>> Functions = new Dictionary<string, Func<object, object>>
        {
            { "GenerateSessionId", _ => new { SessionId = NewId() } }
        };
        /// <summary>A function adds its log lines here while it runs; they come back in the result's Logs.</summary>
        public List<LogStatement> ScriptLogs;
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        /// <summary>The logged-in account, which the calls after login act for.</summary>
        public Account Session;
        /// <summary>Player events (under the player's entity, namespace "title.player") and telemetry events.</summary>
        public List<EventContents> Events = new List<EventContents>();

        class Failure : Exception { public PlayFabError Error; }

        static Failure Fail(PlayFabErrorCode code, string message, int httpCode = 400)
            => new Failure { Error = new PlayFabError { Error = code, ErrorMessage = message, HttpCode = httpCode, HttpStatus = httpCode == 503 ? "Service Unavailable" : "Bad Request" } };

        static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();

        /// <summary>Answers a call in the next frame, from the title as it is then.</summary>
        internal static void Answer<T>(Func<PlayFabTitle, T> call, Action<T> resultCallback, Action<PlayFabError> errorCallback)
        {
            EngineHost.Post(() =>
            {
                T result;
                try
                {
                    if (Current.Unreachable)
                        throw Fail(PlayFabErrorCode.ServiceUnavailable, "The title cannot be reached", 503);
                    result = call(Current);
                }
                catch (Failure failure)
                {
                    errorCallback?.Invoke(failure.Error);
                    return;
                }
                resultCallback?.Invoke(result);
            });
        }

        Account LoggedIn() => Session ?? throw Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");

        internal LoginResult Login(LoginWithCustomIDRequest request)
        {
            if (!Accounts.TryGetValue(request.CustomId ?? "", out var account))
            {
                if (request.CreateAccount != true)
                    throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                account = new Account { PlayFabId = NewId(), EntityId = NewId(), Created = DateTime.UtcNow };
                Accounts.Add(request.CustomId, account);
            }
            var newlyCreated = !account.LoggedInBefore;
            account.LoggedInBefore = true;
            account.SessionTicket = account.PlayFabId + "-" + NewId();
            Session = account;
            return new LoginResult
            {
                PlayFabId = account.PlayFabId, SessionTicket = account.SessionTicket, NewlyCreated = newlyCreated,
                EntityToken = new EntityTokenResponse { Entity = new ClientModels.EntityKey { Id = account.EntityId, Type = PlayerEntityType } }
            };
        }

        /// <summary>The account info holds the title's first-login date (the account's creation).</summary>
        internal GetPlayerCombinedInfoResult CombinedInfo(GetPlayerCombinedInfoRequest request)
        {
            var account = LoggedIn();
            var info = request.InfoRequestParameters?.GetUserAccountInfo == true ? new UserAccountInfo { TitleInfo = new UserTitleInfo { FirstLogin = account.Created } } : null;
            return new GetPlayerCombinedInfoResult { InfoResultPayload = new GetPlayerCombinedInfoResultPayload { AccountInfo = info } };
        }

        /// <summary>A script's own failure (unknown or throwing function) comes back in the result's Error.</summary>
        internal ExecuteCloudScriptResult ExecuteCloudScript(ExecuteCloudScriptRequest request)
        {
            LoggedIn();
            var result = new ExecuteCloudScriptResult { FunctionName = request.FunctionName, Logs = ScriptLogs = new List<LogStatement>() };
            if (!Functions.TryGetValue(request.FunctionName ?? "", out var function))
                result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + request.FunctionName + " was found to execute" };
            else
            {
                try { var value = function(request.FunctionParameter); result.FunctionResult = value == null ? null : JToken.FromObject(value); }
                catch (Exception e) { result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = e.Message, StackTrace = e.StackTrace }; }
            }
            return result;
        }

        internal GetTimeResult GetTime()
        {
            LoggedIn();
            return new GetTimeResult { Time = DateTime.UtcNow };
        }

        /// <summary>Newest first, at most 10 entries, as the server answers by default.</summary>
        internal GetTitleNewsResult GetTitleNews(GetTitleNewsRequest request)
        {
            LoggedIn();
            return new GetTitleNewsResult { News = News.OrderByDescending(item => item.Timestamp).Take(10).ToList() };
        }

        /// <summary>Pays the item's price in the given currency and grants it, with a bundle's contents.</summary>
        internal PurchaseItemResult PurchaseItem(PurchaseItemRequest request)
        {
            var account = LoggedIn();
            if (!Catalog.TryGetValue(request.ItemId ?? "", out var item) || !item.Prices.TryGetValue(request.VirtualCurrency ?? "", out var price))
                throw Fail(PlayFabErrorCode.ItemNotFound, "No item " + request.ItemId + " for sale in " + request.VirtualCurrency);
            if (request.Price != price)
                throw Fail(PlayFabErrorCode.InvalidParams, "Item " + item.ItemId + " costs " + price + ", not " + request.Price);
            account.VirtualCurrency.TryGetValue(request.VirtualCurrency, out var balance);
            if (balance < price)
                throw Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds: " + balance + " " + request.VirtualCurrency);
            account.VirtualCurrency[request.VirtualCurrency] = balance - price;
            var granted = new List<ItemInstance>();
            Grant(account, item, granted);
            return new PurchaseItemResult { Items = granted };
        }

        void Grant(Account account, CatalogItem item, List<ItemInstance> granted)
        {
            granted.Add(new ItemInstance { ItemId = item.ItemId, BundleContents = item.BundledItems, RemainingUses = item.Uses });
            foreach (var currency in item.BundledCurrencies ?? new Dictionary<string, int>())
            {
                account.VirtualCurrency.TryGetValue(currency.Key, out var balance);
                account.VirtualCurrency[currency.Key] = balance + currency.Value;
            }
            foreach (var id in item.BundledItems ?? new List<string>())
                Grant(account, Catalog[id], granted);
        }

        /// <summary>Sets the Data keys and removes KeysToRemove.</summary>
        internal UpdateUserDataResult UpdateUserData(ClientModels.UpdateUserDataRequest request)
        {
            var account = LoggedIn();
            foreach (var pair in request.Data ?? new Dictionary<string, string>())
                account.UserData[pair.Key] = new UserDataRecord { Value = pair.Value, Permission = request.Permission ?? UserDataPermission.Private };
            foreach (var key in request.KeysToRemove ?? new List<string>())
                account.UserData.Remove(key);
            return new UpdateUserDataResult();
        }

        internal WriteEventResponse WritePlayerEvent(WriteClientPlayerEventRequest request)
        {
            var account = LoggedIn();
            Events.Add(new EventContents
            {
                Entity = new EventsModels.EntityKey { Id = account.EntityId, Type = PlayerEntityType }, EventNamespace = "title.player",
                Name = request.EventName, Payload = request.Body
            });
            return new WriteEventResponse();
        }

        internal WriteEventsResponse WriteTelemetryEvents(WriteEventsRequest request)
        {
            LoggedIn();
            Events.AddRange(request.Events);
            return new WriteEventsResponse();
        }
    }
}
