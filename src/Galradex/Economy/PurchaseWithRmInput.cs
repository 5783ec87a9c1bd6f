using Galradex.Networking.Core;

namespace Galradex.Economy
{
    /// <summary>
    /// A real-money purchase of one offer, with the PlayFab session and catalog it is made for.
    /// </summary>
    public class PurchaseWithRmInput : IRequestInput
    {
        public int Id { get; set; }
        public int PriceInGold { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string PlayFabId { get; set; }
        public string SessionTicket { get; set; }
        public string CatalogVersion { get; set; }
        public string StoreId { get; set; }
    }
}
