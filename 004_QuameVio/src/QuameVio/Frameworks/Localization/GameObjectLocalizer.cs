/*
 * Chooses which configured GameObjects to show for the current language. Each entry pairs a
 * language string with an object. RefreshText activates the entries whose language equals
 * Localization.GetLanguage() and deactivates all the others.
 */
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
    public class GameObjectLocalizer : BaseLocalizer
    {
        [System.Serializable]
        private struct LocalizedImage
        {
            public string language;
            public GameObject gameObjectToUse;
        }

        [SerializeField]
        private LocalizedImage[] m_localizedImages;

        public override void RefreshText()
        {
            if(m_localizedImages.Length > 0)
            {
                bool hadValidLanguage = false;
                string language = Localization.GetLanguage();

                for(int i = 0; i < m_localizedImages.Length; ++i)
                {
                    // The comparison is an exact string match, and several entries with the same
                    // language are all activated.
                    if(m_localizedImages[i].language == language)
                    {
                        m_localizedImages[i].gameObjectToUse.SetActive(true);
                        hadValidLanguage = true;
                    }
                    else
                    {
                        m_localizedImages[i].gameObjectToUse.SetActive(false);
                    }
                }

                // When nothing matched, every entry has just been deactivated, so the first entry
                // is switched back on as the fallback.
                if(!hadValidLanguage)
                {
                    Debug.LogError(GetType() + "::RefreshText() - Language not supported.  Language - "
                                   + language + ". On GameObject - " + gameObject.name);
                    m_localizedImages[0].gameObjectToUse.SetActive(true);
                }
            }
            else
            {
                // An empty array is only logged, and no objects change.
                Debug.LogError(GetType() + "::RefreshText() - Script is not setup correctly. On GameObject - " + gameObject.name);
            }
        }
    }
}
