/*
 * Fixed-message error that RequestBase treats as a connection failure and hands to the retry
 * controller instead of its subscriber.
 */
namespace Galradex.Networking.Error
{
    public class ConnectionException : System.Exception
    {
        public override string Message
        {
            get { return "Connection error occured."; }
        }
    }
}
