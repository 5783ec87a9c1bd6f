/*
 * Per-request hook that RequestBase calls on each result, after the shared IProcessResultService.
 */
namespace Galradex.Networking.Core
{
    public interface IResultProcessor
    {
        void Process(IRequestResult result);
    }
}
