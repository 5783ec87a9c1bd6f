/*
 * Multi-session controller that raises MultiSessionDetected on the first NotifyError only; the
 * flag is never reset, so later calls are ignored for the life of the instance.
 */
using UnityEngine.Events;

namespace Galradex.Networking
{
    public class SimpleMultiSessionController : IMultiSessionController
    {
        private bool m_eventRaised;

        public event UnityAction MultiSessionDetected;

        public void NotifyError()
        {
            if (!m_eventRaised)
            {
                MultiSessionDetected?.Invoke();
                m_eventRaised = true;
            }
        }
    }
    
    public interface IMultiSessionController : ISystem
    {
        event UnityAction MultiSessionDetected;
        void NotifyError();
    }
}
