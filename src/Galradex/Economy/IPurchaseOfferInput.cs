/*
 * Request input naming the offer to buy, with optional caller data.
 */
using Galradex.Networking.Core;

namespace Galradex.Economy
{
    public interface IPurchaseOfferInput : IRequestInput
    {
        int OfferId { get; set; }

        object CustomData { get; set; }
    }
}
