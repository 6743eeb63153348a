/*
 * Writes the localized string for id into a TextMesh on the same object, looking the component up
 * once and caching it.
 */
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
    public class TextMeshLocalizer : BaseLocalizer
    {
        private TextMesh m_text;

        private TextMesh text
        {
            get
            {
                if (m_text == null)
                {
                    m_text = GetComponent<TextMesh>();
                }
                return m_text;
            }
        }

        public override void RefreshText()
        {
            text.text = Localization.GetText(id);
        }
    }
}
