/*
 * Base for components that show content for a localization id. It refreshes in Start, on each
 * language change event and whenever id is assigned, and it unsubscribes in OnDestroy. Overrides
 * of Start or OnDestroy must call the base method to keep the subscription balanced.
 */
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
    public abstract class BaseLocalizer : MonoBehaviour
    {
        [SerializeField]
        private string m_id;

        public string id
        {
            get { return m_id; }
            set
            {
                m_id = value;
                RefreshText();
            }
        }

        public abstract void RefreshText();

        protected virtual void Start()
        {
            Localization.LanguageChangeEvent += OnLanguageChanged;
            RefreshText();
        }

        protected virtual void OnLanguageChanged()
        {
            RefreshText();
        }

        protected virtual void OnDestroy()
        {
            Localization.LanguageChangeEvent -= OnLanguageChanged;
        }
    }
}
