/*
 * Contract for the shared service that RequestBase sends every result through before its
 * subscriber sees it.
 */
namespace Galradex.Networking.Core
{
    public interface IProcessResultService : ISystem
    {
        void Process(IRequestResult result);
    }
}
