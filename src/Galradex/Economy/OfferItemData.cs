/*
 * One item in a purchase result; PurchaseOfferRequest forwards a result only when an item is
 * flagged as a bundle or currency pack.
 */
namespace Galradex.Economy
{
    public class OfferItemData
    {
        #region INITIALIZE

        /// <summary>
        /// Id and Amount can be set from outside but are readable only inside this class.
        /// </summary>
        public int Id { set; private get; }
        public int Amount { set; private get; }
        public bool IsVcPack { get; set; }
        public bool IsBundle { get; set; }
        

        #endregion
    }
}
