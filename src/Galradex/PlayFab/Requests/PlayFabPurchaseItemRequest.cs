/*
 * Buys one catalog item with virtual currency through PlayFab and turns the granted items into a
 * PurchaseOfferResult. Init must run before subscribing, because SubscribeCore and its callback
 * read the stored input to build the request and to fill OfferId. Failed calls go to the shared
 * ErrorHandler.
 */
using Galradex.Economy;
using Galradex.Networking;
using Galradex.Networking.Core;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System;
using System.Threading;
using Galradex.PlayFab.Core;

namespace Galradex.PlayFab.Requests
{
	/// <summary>
	/// Purchases a catalog item with virtual currency.
	/// </summary>
	public class PlayFabPurchaseItemRequest : RequestBase<PurchaseOfferResult>
	{
		/// <summary>
		/// Set by Init and read again inside the success callback.
		/// </summary>
		private PurchaseItemInput m_input;

		public PlayFabPurchaseItemRequest(IResultProcessor resultProcessor) : base(resultProcessor)
		{
		}

		public override IRequestBase<PurchaseOfferResult> Init(IRequestInput input)
		{
			m_input = (PurchaseItemInput)input;
			return this;
		}

		protected override void SubscribeCore(IObserver<PurchaseOfferResult> observer, CancellationToken cancelToken)
		{
			// The converter is resolved here but not used in this method.
			var currencyConversion = DependencyManager.Instance.Resolve<ICurrencyConversionProvider>();

			PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest
			{
				CatalogVersion = "1",
				ItemId = m_input.ItemId.ToString(),
				Price = m_input.Price,
				VirtualCurrency = m_input.VirtualCurrency
			},
			res =>
			{
				var result = new PurchaseOfferResult
				{
					OfferId = m_input.ItemId,
					Items = new List<OfferItemData>()
				};
				foreach (var item in res.Items)
				{
					// int.Parse needs each granted ItemId to be an integer string; any other id
					// throws inside the callback.
					var purchasedItem = new OfferItemData
					{
						Id = int.Parse(item.ItemId)
					};
					// Bundles are checked first, then items with uses, and anything else is
					// treated as a currency pack.
					if (item.BundleContents != null && item.BundleContents.Count > 0)
					{
						purchasedItem.IsBundle = true;
					}
					else if (item.RemainingUses > 0)
					{
						// A null RemainingUses fails the check above, so Value is read only when
						// set; for example, 5 uses gives Amount 5.
						purchasedItem.Amount = item.RemainingUses.Value;
					}
					else
					{
						purchasedItem.IsVcPack = true;
					}
					result.Items.Add(purchasedItem);
				}

				observer.OnNext(result);
				observer.OnCompleted();
			},
			error => ErrorHandler.Handle<PurchaseOfferResult>(error, observer));
		}
	}
}
