/*
 * Inputs for purchase requests: one names an offer by id with optional custom data, the other
 * fixes an item id, its price and the currency code.
 */
using Galradex.Networking.Core;

namespace Galradex.Economy
{
    public class ProcessOfferInput : IPurchaseOfferInput
    {
        public int OfferId { get; set; }

        public object CustomData { get; set; }
    }

    public class PurchaseItemInput : IRequestInput
    {
        /// <summary>
        /// The private setters keep these values fixed after construction.
        /// </summary>
        public PurchaseItemInput(int itemId, int price, string virtualCurrency)
        {
            ItemId = itemId;
            Price = price;
            VirtualCurrency = virtualCurrency;
        }

        public int ItemId { get; private set; }

        public int Price { get; private set; }

        public string VirtualCurrency { get; private set; }
    }

}
