/*
 * Outcome of an offer purchase: the offer id and the items it contains.
 */
using System.Collections.Generic;
using Galradex.Networking.Core;

namespace Galradex.Economy
{
    public class PurchaseOfferResult : SimpleRequestResult
    {
        public int OfferId { get; set; }

        public List<OfferItemData> Items { get; set; }
    }
}
