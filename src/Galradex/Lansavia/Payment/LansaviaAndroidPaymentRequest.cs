/*
 * Runs a real-money purchase through the Lansavia payment service on Android and reports whether
 * it was cancelled. SubscribeCore builds a one-item payment from the input and the settings asset,
 * then posts it. OpenPaymentView takes the created payment, keeps its id and opens the SDK web
 * view. HandleWebViewEvent reacts to that view, and when the window closes, OnPaymentFinished
 * fetches the payment by id and maps its status to a result or an error. Init must run before
 * subscribing, and CoreData.UserId must already be set by login. The observer, token and payment
 * id are fields shared across these callbacks.
 */
namespace Galradex.Lansavia.Payment
{
	using Galradex.Economy;
	using Galradex.Networking;
	using global::Lansavia.Unity;
	using Galradex.Lansavia.Core;
	using Galradex.Networking.Core;
	using System;
	using System.Threading;
	using System.Collections.Generic;
	using Galradex.Networking.Error;
    using UnityEngine;


    public class LansaviaAndroidPaymentRequest : RequestBase<CancelRequestResult>
	{
		// Parameters
		private PurchaseWithRmInput m_input;

        // Property fields
        private IObserver<CancelRequestResult> m_observer;
        private CancellationToken m_cancelToken;
        private string m_paymentId;

        
        
		/// <summary>
		/// The input is supplied through Init instead of the constructor.
		/// </summary>
		public LansaviaAndroidPaymentRequest () : base (null) {}

        public override IRequestBase<CancelRequestResult> Init(IRequestInput input)
        {
            // The cast throws InvalidCastException for any input that is not a
            // PurchaseWithRmInput. Returning this lets Init be chained into the subscription.
            m_input = (PurchaseWithRmInput)input;
            return this;
        }

		protected override void SubscribeCore (IObserver<CancelRequestResult> observer, CancellationToken cancelToken)
		{
            Verify<ArgumentNullException>.IsNotNull(observer, nameof(observer));

            m_observer = observer;
            m_cancelToken = cancelToken;

            // Failures while building or posting the payment go to the observer instead of
            // escaping SubscribeCore. For example, a missing settings asset leaves settings null,
            // and reading CallbackUrl then throws.
            try
            {
                var env = SdkPlugin.settings.environment;
                var settings = Resources.Load<AndroidPaymentSettings>("Lansavia/AndroidPaymentSettings");

                var payment = new Payment()
                {
                    appId = SdkPlugin.settings.appId,
                    userId = CoreData.UserId,
                    callbackUrl = settings.CallbackUrl,
                    finishPageUrl = settings.FinishPageUrl,
                    playFabId = m_input.PlayFabId,
                    sessionTicket = m_input.SessionTicket,
                    catalogVersion = m_input.CatalogVersion,
                    storeId = m_input.StoreId
                };

                // The price comes from PriceInGold and the quantity is fixed at one, so the
                // payment carries exactly this single item.
                var item = new PaymentItem()
                {
                    itemName = m_input.Name,
                    itemId = m_input.Id.ToString(),
                    unitPrice = m_input.PriceInGold,
                    quantity = 1,
                    imageUrl = m_input.ImageUrl,
                    description = m_input.Description
                };

                payment.paymentItems = new List<PaymentItem>();
                payment.paymentItems.Add(item);
                
                RestApiHelper.PostPayment(
                    payment,
                    CoroutineHost.Instance,
                    OpenPaymentView);
            }
            catch (Exception e)
            {
                m_observer.OnError(e);
            }
		}
        
        private void OpenPaymentView(RawResult rawResult)
        {
            try
            {
                if (rawResult.statusCode >= 200 && rawResult.statusCode < 300)
                {
                    RestApiResult<Payment> result = null;

                    // A 2xx body that cannot be parsed is reported as a ConnectionException, not
                    // as the parse error itself.
                    try
                    {
                        result = RestApi.HandleRequestCallback<Payment>(rawResult);
                    }
                    catch (System.Exception)
                    {
                        m_observer.OnError(new ConnectionException());
                        return;
                    }

                    Payment payment = result.GetFirstEntry();

                    // Saved because HandleWebViewEvent needs this id to query the payment once the
                    // view closes.
                    m_paymentId = payment.paymentId;

                    SdkPlugin.OpenPaymentView(payment, HandleWebViewEvent);
                }
                else if (rawResult.statusCode == 0)
                {
                    Debug.LogWarning("Payment warning");
                    // Status 0 rebuilds and posts the whole payment again with the same observer
                    // and token. This repeats each time status 0 comes back.
                    SubscribeCore(m_observer, m_cancelToken);
                }
                else
                {
                    m_observer.OnError(new Exception($"Payment failed. Error code: {rawResult.statusCode}"));
                }
            }
            catch (Exception e)
            {
                m_observer.OnError(e);
            }
        }

        private void HandleWebViewEvent(WebViewEvent result)
        {
            try
            {
                // Only these three kinds act on the observer; any other kind leaves it untouched.
                switch (result.kind)
                {
                    case WebViewEventKind.CloseWindow:
                        // Closing the window does not decide the outcome. The stored payment id is
                        // queried, and OnPaymentFinished reads the final status.
                        RestApiHelper.GetPayment(CoreData.UserId, m_paymentId,
                            CoroutineHost.Instance, OnPaymentFinished);
                        break;
                    case WebViewEventKind.LoadPageError:
                        m_observer.OnError(new Exception($"Payment failed: {result.message}"));
                        break;
                    case WebViewEventKind.UrlIgnored:
                        // An ignored URL is reported as a cancellation result, not as an error.
                        m_observer.OnNext(new CancelRequestResult() { Cancelled = true });
                        m_observer.OnCompleted();
                        break;
                }
            }
            catch (Exception e)
            {
                m_observer.OnError(e);
            }
        }

        private void OnPaymentFinished(RawResult rawResult)
        {
            try
            {
                if (rawResult.statusCode >= 200 && rawResult.statusCode < 300)
                {
                    RestApiResult<Payment> result = RestApi.HandleRequestCallback<Payment>(rawResult);
                    Payment payment = result.GetFirstEntry();

                    // Status 2 emits Cancelled false, 3 emits Cancelled true, and 4 raises
                    // "Payment Expired". Anything else, e.g. 1, raises an error that names the
                    // status.
                    switch (payment.status)
                    {
                        case 2:
                            m_observer.OnNext(new CancelRequestResult() { Cancelled = false });
                            m_observer.OnCompleted();
                            break;
                        case 3:
                            m_observer.OnNext(new CancelRequestResult() { Cancelled = true });
                            m_observer.OnCompleted();
                            break;
                        case 4:
                            m_observer.OnError(new Exception("Payment Expired"));
                            break;
                        default:
                            m_observer.OnError(new Exception($"Payment failed. Status: {payment.status}"));
                            break;
                    }
                }
                else
                {
                    // Unlike in OpenPaymentView, status 0 is not retried here; it ends in this
                    // error with code 0.
                    m_observer.OnError(new Exception($"Payment failed. Error code: {rawResult.statusCode}"));
                }
            }
            catch (Exception e)
            {
                m_observer.OnError(e);
            }
        }
    }
}
