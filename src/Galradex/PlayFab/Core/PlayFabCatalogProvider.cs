using System.Collections.Generic;

using Newtonsoft.Json;
using UnityEngine;

using Galradex.Economy;

namespace Galradex.PlayFab.Core
{
    /// <summary>
    /// Offers from the catalog file shipped in Resources, with the session of the current login.
    /// </summary>
    public class PlayFabCatalogProvider : ICatalogProvider, ISystem
    {
        private class CatalogFile
        {
            public string CatalogVersion;
            public string StoreId;
            public List<OfferInfo> Offers;
        }

        private readonly CatalogFile m_catalog;

        public PlayFabCatalogProvider()
        {
            m_catalog = JsonConvert.DeserializeObject<CatalogFile>(Resources.Load<TextAsset>("PlayFabCatalog").text);
        }

        /// <summary>
        /// Null for an id that is not in the catalog.
        /// </summary>
        public OfferInfo FindOffer(int offerId)
        {
            return m_catalog.Offers.Find(offer => offer.Id == offerId);
        }

        public Dictionary<string, string> GetPlayFabInfo()
        {
            return new Dictionary<string, string>
            {
                { "PlayFabId", PlayFabLoginData.PlayFabId },
                { "SessionTicket", PlayFabLoginData.SessionTicket },
                { "CatalogVersion", m_catalog.CatalogVersion },
                { "StoreId", m_catalog.StoreId },
            };
        }
    }
}
