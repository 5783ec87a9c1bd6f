using System.Collections.Generic;

namespace Galradex.Economy
{
    /// <summary>
    /// A catalog offer. BundledItems and BundledVc map an item or currency id to its count.
    /// </summary>
    public class OfferInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public Currency Price { get; set; }
        public Dictionary<int, int> BundledItems { get; set; }
        public Dictionary<int, int> BundledVc { get; set; }
    }
}
