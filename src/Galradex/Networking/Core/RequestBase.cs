/*
 * Extension that wraps a request in a RequestWrapper; useFade is not passed, so it keeps its
 * default of true.
 */
namespace Galradex.Networking.Core
{
    public static class RequestBase
    {
        public static IRequestBase<T> Wrap<T>(this IRequestBase<T> request, bool blockUI = true, bool useDefaultErrorHandling = true) where T : IRequestResult
        {
            return new RequestWrapper<T>(request, blockUI, useDefaultErrorHandling: useDefaultErrorHandling);
        }
        
    }
}
