/*
 * Error code and message that every request result exposes; SimpleRequestResult maps its public
 * fields onto them.
 */
namespace Galradex.Networking.Core
{
    public interface IRequestResult
    {
        int ErrorCode { get; }
        string ErrorMessage { get; }
    }
}
