/*
 * Request result that also reports whether a cancellation took effect.
 */
using Galradex.Networking.Core;

namespace Galradex.Economy
{
    public class CancelRequestResult : SimpleRequestResult
    {
        public bool Cancelled { get; set; }
    }
}
