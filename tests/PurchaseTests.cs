/*
 * Buys offers through the Lansavia real-money purchase request wrapped in PurchaseOfferRequest,
 * after signing in with the login test helpers. Buy subscribes, then sets the status of the newest
 * order in LansaviaPlatform.Orders before any frame runs, and finally advances up to 30 frames;
 * each test then reads the result, error or completion from the Run. Items turns granted items
 * into short strings such as 1x500 vc, meaning id 1, amount 500 and a currency pack, so whole
 * grants can be compared as arrays.
 */
using System;
using System.Linq;
using Galradex.Economy;
using Galradex.Lansavia.Payment;
using Galradex.Networking.Core;
using Galradex.PlayFab.Core;
using Galradex.Rx;
using Lansavia.Unity;
using Xunit;

namespace Galradex.Tests
{
    public class PurchaseTests
    {
        class Run
        {
            public PurchaseOfferResult Result;
            public Exception Error;
            public bool Completed;
        }

        static void SignIn()
        {
            // The app id set here is the one later found on each order, and the login fills in the
            // PlayFab data the order also carries.
            SdkPlugin.settings = new SdkSettings { appId = "galradex", environment = "sandbox" };
            Assert.True(LoginTests.Login(LoginTests.Start("u-200")).Completed);
        }

        /// <summary>Buys an offer; the test then marks the new order with the status (0: left unpaid).</summary>
        static Run Buy(int offerId, int status = 0)
        {
            var run = new Run();
            new PurchaseOfferRequest<SimpleRequestResult>(new LansaviaPurchaseWithRmRequest(new LansaviaAndroidPaymentRequest()), null, null)
                .Init(new ProcessOfferInput { OfferId = offerId })
                .Subscribe(r => run.Result = r, e => run.Error = e, () => run.Completed = true);
            // The order already exists once Subscribe returns, so its status is set before any
            // frame lets the payment finish.
            if (status != 0)
                LansaviaPlatform.Orders[^1].status = status;
            TestScene.RunUntil(() => run.Completed || run.Error != null, 30);
            return run;
        }

        static string[] Items(PurchaseOfferResult result)
            => result.Items.Select(item => $"{Read(item, "Id")}x{Read(item, "Amount")}{(item.IsBundle ? " bundle" : "")}{(item.IsVcPack ? " vc" : "")}").ToArray();

        /// <summary>
        /// Reads a property of the item by name through reflection.
        /// </summary>
        static object Read(OfferItemData item, string property) => typeof(OfferItemData).GetProperty(property).GetValue(item);

        [Fact]
        public void PaidOrderGrantsTheOffer()
        {
            SignIn();
            var run = Buy(2, 2);

            Assert.True(run.Completed);
            Assert.Equal(2, run.Result.OfferId);
            // The bundle itself, its currency, a gold pouch (whose own offer bundles currency), swords.
            Assert.Equal(new[] { "2x0 bundle", "1x500 vc", "1x1 vc", "10x2" }, Items(run.Result));
            var order = LansaviaPlatform.Orders[^1];
            // The order carries the app id from SignIn, the user and PlayFab session from the
            // login, and the catalog and store names.
            Assert.Equal(("galradex", "u-200", PlayFabLoginData.PlayFabId, PlayFabLoginData.SessionTicket, "Main", "RealMoney"),
                (order.appId, order.userId, order.playFabId, order.sessionTicket, order.catalogVersion, order.storeId));
            Assert.Equal("http://127.0.0.1/lansavia/payment/callback", order.callbackUrl);
            var item = Assert.Single(order.paymentItems);
            Assert.Equal(("2", "Starter Bundle", 480, 1), (item.itemId, item.itemName, item.unitPrice, item.quantity));
        }

        [Fact]
        public void UnpaidExpiredAndFailedPaymentsFail()
        {
            SignIn();
            // An order left unpaid fails with its status in the message. An expired order and a
            // page-load error each fail with their own message.
            Assert.Equal("Payment failed. Status: 1", Buy(2).Error.Message);
            Assert.Equal("Payment Expired", Buy(2, 4).Error.Message);
            LansaviaPlatform.NextPageEvent = new WebViewEvent { kind = WebViewEventKind.LoadPageError, message = "net::ERR_CONNECTION_REFUSED" };
            Assert.Equal("Payment failed: net::ERR_CONNECTION_REFUSED", Buy(2).Error.Message);

            // No answer to the order is sent again at once; the new order then comes back unpaid.
            var orders = LansaviaPlatform.Orders.Count;
            LansaviaPlatform.NextOrderAnswer = new RawResult { statusCode = 0 };
            Assert.Equal("Payment failed. Status: 1", Buy(2).Error.Message);
            // Only one more order is counted after the unanswered request is sent again.
            Assert.Equal(orders + 1, LansaviaPlatform.Orders.Count);
        }

        [Fact]
        public void CancelledPaymentGrantsNothing()
        {
            SignIn();
            PurchaseOfferResult inner = null;
            // The inner request on its own, given a cancelled order, returns the offer id with no
            // items.
            new LansaviaPurchaseWithRmRequest(new LansaviaAndroidPaymentRequest()).Init(new PurchaseWithRmInput { Id = 2 }).Subscribe(r => inner = r);
            LansaviaPlatform.Orders[^1].status = 3;
            TestScene.RunUntil(() => inner != null, 30);
            Assert.Equal(2, inner.OfferId);
            Assert.Empty(inner.Items);

            // With no items, PurchaseOfferRequest passes on nothing, but it completes.
            var cancelled = Buy(2, 3);
            // A page event of kind UrlIgnored ends the purchase the same way as cancelling it.
            LansaviaPlatform.NextPageEvent = new WebViewEvent { kind = WebViewEventKind.UrlIgnored };
            var ignored = Buy(2);
            foreach (var run in new[] { cancelled, ignored })
                Assert.True(run.Result == null && run.Error == null && run.Completed);
        }

        [Fact]
        public void ItemsFollowTheOffersBundles()
        {
            SignIn();
            // Offer 1 grants a single currency pack of amount 100. Offer 3 grants its own bundle
            // entry and one of item 10, which is not marked as a currency pack.
            Assert.Equal(new[] { "1x100 vc" }, Items(Buy(1, 2).Result));
            // An item with no offer of its own is no currency pack.
            Assert.Equal(new[] { "3x0 bundle", "10x1" }, Items(Buy(3, 2).Result));
        }
    }
}
