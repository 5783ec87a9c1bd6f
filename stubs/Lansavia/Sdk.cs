// Stand-in for the Lansavia SDK (sign-in and billing): the members the parts call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lansavia.Unity
{
    public class LoginInfo { public string userId; }

    public class SdkSettings { public string appId; public string environment; }

    public static class SdkPlugin
    {
        public static LoginInfo loginInfo { get; set; }
        public static SdkSettings settings { get; set; } = new SdkSettings();

        public static void Initialize() => throw new NotImplementedException();
        public static void OpenPaymentView(Payment payment, Action<WebViewEvent> callback) => throw new NotImplementedException();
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
        public static RestApiResult<T> HandleRequestCallback<T>(RawResult rawResult) => throw new NotImplementedException();
    }

    public static class RestApiHelper
    {
        public static void GetMyProfile(MonoBehaviour host, Action<RawResult> callback, PeopleQueryParameterBuilder queryParameters) => throw new NotImplementedException();
        public static void PostPayment(Payment payment, MonoBehaviour host, Action<RawResult> callback) => throw new NotImplementedException();
        public static void GetPayment(string userId, string paymentId, MonoBehaviour host, Action<RawResult> callback) => throw new NotImplementedException();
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
