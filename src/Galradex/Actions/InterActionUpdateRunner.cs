/*
 * Runs the scheduler once per Unity frame; Init must be called before the first Update.
 */
using UnityEngine;

namespace Galradex.Actions
{
    public class InterActionUpdateRunner : MonoBehaviour
    {
        private InterActionScheduler m_scheduler;

        public void Init(InterActionScheduler scheduler)
        {
            m_scheduler = scheduler;
        }

        void Update()
        {
            m_scheduler.Run();
        }
    }
}
