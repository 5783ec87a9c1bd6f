/*
 * Error notifier that passes each message straight to ErrorOccured listeners and does nothing when
 * none are attached.
 */
using UnityEngine.Events;

namespace Galradex.Networking
{
    public interface IErrorNotifier : ISystem
    {
        void Notify(string errorMessage);
    }

    public class SimpleErrorNotifier : IErrorNotifier
    {
        public event UnityAction<string> ErrorOccured;

        public void Notify(string errorMessage)
        {
            ErrorOccured?.Invoke(errorMessage);
        }
    }
}
