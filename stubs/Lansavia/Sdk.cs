// Stand-in for the Lansavia SDK (sign-in and billing): the members the parts call, answering on a
// later frame from an in-memory platform (LansaviaPlatform) that the host or a test sets up.
// Billing answers unpaid: the payment page closes without payment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Lansavia.Unity
{
    public class LoginInfo { public string userId; }

    public class SdkSettings { public string appId; public string environment; }

    /// <summary>
    /// The platform behind the SDK, not part of it: the signed-in user and the payment orders.
    /// Only the host or a test sets them; each Next* answer is used once.
    /// </summary>
    public static class LansaviaPlatform
    {
        /// <summary>The signed-in user's profile; null when nobody is signed in.</summary>
        public static Person User;
        /// <summary>Orders as created: status 1 waits for payment; only a test sets 2 (paid),
        /// 3 (cancelled) or 4 (expired).</summary>
        public static readonly List<Payment> Orders = new List<Payment>();
        /// <summary>The next profile request answers this (status 0: no answer arrived).</summary>
        public static RawResult NextProfileAnswer;
        /// <summary>The next order creation answers this.</summary>
        public static RawResult NextOrderAnswer;
        /// <summary>The next payment page ends with this event instead of closing.</summary>
        public static WebViewEvent NextPageEvent;

        internal static T Take<T>(ref T next) { var value = next; next = default(T); return value; }

        internal static RawResult Answer(int statusCode, string body) => new RawResult { statusCode = statusCode, body = Encoding.UTF8.GetBytes(body) };

        internal static void Send(MonoBehaviour host, Action<RawResult> callback, RawResult answer) => host.StartCoroutine(Later(callback, answer));

        static IEnumerator Later(Action<RawResult> callback, RawResult answer)
        {
            yield return null;
            callback(answer);
        }
    }

    public static class SdkPlugin
    {
        public static LoginInfo loginInfo { get; set; }
        public static SdkSettings settings { get; set; } = new SdkSettings();

        /// <summary>Takes the platform's signed-in user; loginInfo is null when there is none.</summary>
        public static void Initialize() => loginInfo = LansaviaPlatform.User == null ? null : new LoginInfo { userId = LansaviaPlatform.User.id };

        /// <summary>The page shows on the next frame and closes without payment, unless a test set
        /// LansaviaPlatform.NextPageEvent.</summary>
        public static void OpenPaymentView(Payment payment, Action<WebViewEvent> callback)
        {
            var result = LansaviaPlatform.Take(ref LansaviaPlatform.NextPageEvent) ?? new WebViewEvent { kind = WebViewEventKind.CloseWindow };
            EngineHost.Post(() => callback(result));
        }
    }

    public class RawResult
    {
        public int statusCode;
        public byte[] body;
    }

    public class RestApiResult<T>
    {
        public List<T> entry = new List<T>();
        public T GetFirstEntry() => entry.Count > 0 ? entry[0] : default(T);
    }

    public static class RestApi
    {
        public static RestApiResult<T> HandleRequestCallback<T>(RawResult rawResult) => JsonUtility.FromJson<RestApiResult<T>>(Encoding.UTF8.GetString(rawResult.body));
    }

    public static class RestApiHelper
    {
        /// <summary>Answers the signed-in user's profile with only the fields asked for.</summary>
        public static void GetMyProfile(MonoBehaviour host, Action<RawResult> callback, PeopleQueryParameterBuilder queryParameters)
        {
            var answer = LansaviaPlatform.Take(ref LansaviaPlatform.NextProfileAnswer);
            var user = LansaviaPlatform.User;
            if (answer == null && user == null)
                answer = LansaviaPlatform.Answer(401, "No user is signed in.");
            if (answer == null)
            {
                var profile = new Dictionary<string, object>();
                foreach (var field in queryParameters.fields)
                    profile[field] = typeof(Person).GetField(field).GetValue(user);
                answer = LansaviaPlatform.Answer(200, JsonUtility.ToJson(new RestApiResult<Dictionary<string, object>> { entry = { profile } }));
            }
            LansaviaPlatform.Send(host, callback, answer);
        }

        /// <summary>Keeps the order, waiting for payment, and answers it with its new payment id.</summary>
        public static void PostPayment(Payment payment, MonoBehaviour host, Action<RawResult> callback)
        {
            var answer = LansaviaPlatform.Take(ref LansaviaPlatform.NextOrderAnswer);
            if (answer == null)
            {
                payment.paymentId = Guid.NewGuid().ToString("N");
                payment.status = 1;
                LansaviaPlatform.Orders.Add(payment);
                answer = LansaviaPlatform.Answer(200, JsonUtility.ToJson(new RestApiResult<Payment> { entry = { payment } }));
            }
            LansaviaPlatform.Send(host, callback, answer);
        }

        public static void GetPayment(string userId, string paymentId, MonoBehaviour host, Action<RawResult> callback)
        {
            var order = LansaviaPlatform.Orders.Find(o => o.paymentId == paymentId && o.userId == userId);
            LansaviaPlatform.Send(host, callback, order == null
                ? LansaviaPlatform.Answer(404, "No such payment.")
                : LansaviaPlatform.Answer(200, JsonUtility.ToJson(new RestApiResult<Payment> { entry = { order } })));
        }
    }

    public class PeopleQueryParameterBuilder
    {
        public List<string> fields;
    }

    public class Person
    {
        public static class Fields
        {
            public const string Id = "id";
            public const string Nickname = "nickname";
            public const string LanguagesSpoken = "languagesSpoken";
            public const string Grade = "grade";
        }

        public string id;
        public string nickname;
        public string languagesSpoken;
        public string grade;
    }

    public class PaymentItem
    {
        public string itemId;
        public string itemName;
        public int unitPrice;
        public int quantity;
        public string imageUrl;
        public string description;
    }

    public class Payment
    {
        public string paymentId;
        public string appId;
        public string userId;
        public string callbackUrl;
        public string finishPageUrl;
        public string playFabId;
        public string sessionTicket;
        public string catalogVersion;
        public string storeId;
        public int status;
        public List<PaymentItem> paymentItems;
    }

    public enum WebViewEventKind { CloseWindow, LoadPageError, UrlIgnored }

    public class WebViewEvent
    {
        public WebViewEventKind kind;
        public string message;
    }
}
