/*
 * Base for minimap scene managers. Each frame it shows the event's remaining-time text; the first
 * time the remaining time reaches zero, it shows zeros, stops updating and raises
 * OnMinimapEventEnd once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.MinimapEvent
{  
    public class BaseMinimapSceneManager : MonoBehaviour
    {
       
        private MinimapEventData m_currentMinimapEventData;
        protected MinimapEventData CurrentMinimapEventData
        {
            get
            {
                // The event data is read from the manager on first access and cached; if the
                // result is null, it is fetched again on the next access.
                if (m_currentMinimapEventData == null)
                {
                    m_currentMinimapEventData = MinimapEventManager.CurrentMinimapEventData;    
                }
                
                return m_currentMinimapEventData;
            }
        }

        public event System.Action OnMinimapEventEnd;

       
        [SerializeField] 
        protected Text m_eventTimerText;       

        /// <summary>
        /// Once this is set, Update does nothing more, so subscribers get only one end event from
        /// this instance.
        /// </summary>
        private bool m_eventEnded = false;
        
        public virtual void Update()
        {
            if (!m_eventEnded && m_eventTimerText != null)
            {
                if (MinimapEventManager.timeRemaining != null)
                {
                    m_eventTimerText.text = MinimapEventManager.TimeRemainingText;

                    if (MinimapEventManager.timeRemaining.Value.TotalSeconds <= 0)
                    {
                        m_eventTimerText.text = "00:00:00";
                        m_eventEnded = true;
                        
                        if (OnMinimapEventEnd != null)
                        {
                            OnMinimapEventEnd();
                        }
                    }
                }
            }
        }
    }
}
