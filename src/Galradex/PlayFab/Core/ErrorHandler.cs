/*
 * Turns a failed PlayFab call into an error on the given observer, separating outages from other
 * failures.
 */
using System;

using PlayFab;

using Galradex.Networking.Error;

namespace Galradex.PlayFab.Core
{
    public class ErrorHandler
    {
        public static void Handle<T>(PlayFabError error, IObserver<T> observer)
        {
            // A 408 timeout or a server-side outage code becomes ConnectionException; any other
            // error is wrapped in PlayFabException.
            if (error.HttpCode == 408 ||
                error.Error == PlayFabErrorCode.ServiceUnavailable ||
                error.Error == PlayFabErrorCode.InternalServerError ||
                error.Error == PlayFabErrorCode.DownstreamServiceUnavailable)
            {
                observer.OnError(new ConnectionException());
            }
            else
            {
                observer.OnError(new PlayFabException(error));
            }
        }
    }
}
