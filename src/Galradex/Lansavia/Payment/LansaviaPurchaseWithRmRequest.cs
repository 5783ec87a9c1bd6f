/*
 * Completes a real-money purchase by handing the input to an injected payment strategy, then
 * building the purchase result from the catalog offer. Init must run before subscribing, because
 * it stores the input that subscription passes to the strategy and reads the offer id from. A
 * cancelled payment still yields one result, carrying the offer id and an empty item list. Errors
 * from the strategy go straight to the observer.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using Galradex.Economy;
using Galradex.Networking;
using Galradex.Networking.Core;
using Galradex.Rx;


namespace Galradex.Lansavia.Payment {
    public class LansaviaPurchaseWithRmRequest :
        RequestBase<PurchaseOfferResult>
    {
        private readonly IRequestBase<CancelRequestResult> m_paymentStrategy;
        private PurchaseWithRmInput m_input;

        /// <summary>
        /// The base gets no result processor because this class builds its result itself inside the
        /// strategy callback.
        /// </summary>
        public LansaviaPurchaseWithRmRequest (IRequestBase<CancelRequestResult> paymentStrategy) : base ((IResultProcessor)null) {
            this.m_paymentStrategy = paymentStrategy;
        }

        public override IRequestBase<PurchaseOfferResult> Init(IRequestInput input) {
            // Any input of another type makes the cast throw InvalidCastException; a null input
            // passes here and fails later when the subscription reads its Id.
            this.m_input = (PurchaseWithRmInput)input;
            return this;
        }

        protected override void SubscribeCore(IObserver<PurchaseOfferResult> observer, CancellationToken cancelToken){
            this.m_paymentStrategy.Init (this.m_input);
            this.m_paymentStrategy.Subscribe ((res) =>  {
                PurchaseOfferResult result = new PurchaseOfferResult {
                    OfferId = this.m_input.Id,
                    Items = new List<OfferItemData>()
                };

                if (!res.Cancelled) {
                    ICatalogProvider catalog = DependencyManager.Instance.Resolve<ICatalogProvider> ();
                    OfferInfo offer = catalog.FindOffer (this.m_input.Id);
                    // Output order is a bundle marker, then currency packs, then bundled items:
                    // offer 5 with BundledVc {100:50} and BundledItems {7:1} yields (5, bundle),
                    // (100, 50, currency pack), (7, 1).
                    if (offer.BundledItems != null && offer.BundledItems.Count > 0)
                        result.Items.Add (new OfferItemData { Id = this.m_input.Id, IsBundle = true });
                    if (offer.BundledVc != null) {
                        foreach (KeyValuePair<int,int> item in offer.BundledVc) {
                            OfferItemData itemData = new OfferItemData {Id = item.Key, Amount = item.Value};
                            itemData.IsVcPack = true;
                            result.Items.Add (itemData);
                        }
                    }
                    if (offer.BundledItems != null) {
                        foreach (KeyValuePair<int, int> item in offer.BundledItems) {
                            OfferItemData itemData = new OfferItemData {Id = item.Key, Amount = item.Value};
                            OfferInfo gemOffer = catalog.FindOffer (item.Key);
                            // A bundled item counts as a currency pack only when its own catalog
                            // offer exists and has at least one bundled currency entry; an item
                            // with no offer gets false.
                            itemData.IsVcPack = gemOffer?.BundledVc != null && gemOffer.BundledVc.Count > 0;
                            result.Items.Add (itemData);
                        }
                    }
                }
                observer.OnNext (result);
                observer.OnCompleted();
            }, observer.OnError);
        }
    }
}
