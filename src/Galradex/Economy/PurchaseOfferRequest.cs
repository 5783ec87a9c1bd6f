/*
 * Buys an offer as an observable request. Init stores the offer id and custom data. Subscribing
 * then looks up the offer and the PlayFab session details through the catalog provider, builds the
 * real-money purchase input and subscribes to the inner request. Its result goes to HandleBundle,
 * which forwards the result only when it contains a bundle or currency pack, and then always
 * completes. Errors from the inner request go straight to the caller's observer. Init must run
 * before subscribing, or the offer id lookup uses the default 0.
 */
using System;
using Galradex.Networking;
using Galradex.Networking.Core;
using Galradex.Rx;

namespace Galradex.Economy
{
    public class PurchaseOfferRequest<TExchangeTokenRequestResult> : RequestBase<PurchaseOfferResult> where TExchangeTokenRequestResult : IRequestResult
    {
        private readonly IRequestBase<PurchaseOfferResult> m_purchaseWithRmRequest;
        private readonly IRequestBase<TExchangeTokenRequestResult> m_exchangeTokenRequest;
        private int m_offerId;
        private object m_customData;
        /// <summary>
        /// Kept from SubscribeCore so that HandleBundle, which receives only the result, can report
        /// to the caller.
        /// </summary>
        private IObserver<PurchaseOfferResult> m_observer;

        public PurchaseOfferRequest(IRequestBase<PurchaseOfferResult> purchaseWithRmRequest,
                                    IRequestBase<TExchangeTokenRequestResult> exchangeTokenRequest,
                                    IResultProcessor processor)
            : base(processor)
        {
            m_purchaseWithRmRequest = purchaseWithRmRequest;
            m_exchangeTokenRequest = exchangeTokenRequest;
        }

        public override IRequestBase<PurchaseOfferResult> Init(IRequestInput input)
        {
            // The cast throws InvalidCastException if the input does not implement
            // IPurchaseOfferInput.
            var offerInput = (IPurchaseOfferInput)input;
            m_offerId = offerInput.OfferId;
            m_customData = offerInput.CustomData;
            // Returns itself so that Init can be chained straight into Subscribe.
            return this;
        }

        protected override void SubscribeCore(IObserver<PurchaseOfferResult> observer, System.Threading.CancellationToken cancelToken)
        {
            m_observer = observer;
            var catalogProvider = DependencyManager.Instance.Resolve<ICatalogProvider>();
            OfferInfo offerInfo = catalogProvider.FindOffer(m_offerId);
            var playfabInfo = catalogProvider.GetPlayFabInfo();
            // The dictionary indexers throw KeyNotFoundException if the provider leaves out any of
            // the four PlayFab keys.
            m_purchaseWithRmRequest.Init(new PurchaseWithRmInput()
                {
                    Id = m_offerId,
                    PriceInGold = offerInfo.Price.Amount,
                    Name = offerInfo.Name,
                    Description = offerInfo.Description,
                    ImageUrl = offerInfo.ImageUrl,

                    PlayFabId = playfabInfo["PlayFabId"],
                    SessionTicket = playfabInfo["SessionTicket"],
                    CatalogVersion = playfabInfo["CatalogVersion"],
                    StoreId = playfabInfo["StoreId"],
                });
            m_purchaseWithRmRequest.Subscribe(HandleBundle, observer.OnError);
        }

        private void HandleBundle(PurchaseOfferResult result)
        {
            // A result with no bundle or currency pack is not passed on; the purchase still
            // completes, so the caller stops waiting.
            if(result.Items.Exists(it => it.IsBundle || it.IsVcPack))
            {
                m_observer.OnNext(result);
            }
            m_observer.OnCompleted();

        }
    }
}
