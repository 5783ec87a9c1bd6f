/*
 * System contracts for looking up catalog offers with PlayFab session details, and for mapping
 * currency codes to numeric ids.
 */
using System.Collections.Generic;

namespace Galradex.Economy
{
    public interface ICatalogProvider : ISystem 
    {
        OfferInfo FindOffer(int offerId);

        /// <summary>
        /// PurchaseOfferRequest reads the PlayFabId, SessionTicket, CatalogVersion and StoreId keys
        /// from this map.
        /// </summary>
        Dictionary<string, string> GetPlayFabInfo();

    }

    public interface ICurrencyConversionProvider : ISystem
    {
        int ToId(string code);
    }
}
