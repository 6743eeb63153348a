/*
 * Shows a number in a UI Text, formatted through Localization.ConvertFloat with an "N" format
 * string built from the decimal-place count. It reformats on language changes. It does not derive
 * from BaseLocalizer and repeats that class's Start, event and OnDestroy pattern itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
    public class UINumericLocalizer : MonoBehaviour
    {
        [SerializeField]
        protected float m_number;
        [SerializeField]
        protected int m_numberOfDecimalPlaces;
        private Text m_text;

        public float number
        {
            get { return m_number; }
            // Each setter refreshes immediately, even before Start has subscribed to language
            // changes.
            set
            {
                m_number = value;
                RefreshText();
            }
        }

        public int numberOfDecimalPlaces
        {
            get { return m_numberOfDecimalPlaces; }
            set
            {
                m_numberOfDecimalPlaces = value;
                RefreshText();
            }
        }

        public Text text
        {
            get
            {
                if(m_text == null)
                {
                    m_text = GetComponent<Text>();
                }
                return m_text;
            }
        }

        /// <summary>
        /// ContextMenu adds a "Refresh Text" entry to the component's inspector menu.
        /// </summary>
        [ContextMenu("Refresh Text")]
        public virtual void RefreshText()
        {
            if (text == null)
            {
                var parentName = (transform.parent != null) ? transform.parent.name : "null";
                Debug.LogWarning("UITextLocalizer was not able to find a UnityEngine.UI.Text on " + name + " to localize. The parent of this GameObject is " + parentName);
            }
            else
            {
                // With 2 decimal places the format string passed is "N2"; how the number is
                // rendered is left to ConvertFloat.
                text.text = Localization.ConvertFloat(m_number, "N" + m_numberOfDecimalPlaces);
            }
        }

        protected virtual void Start()
        {
            // Subscribing here pairs with the removal in OnDestroy; subclasses overriding either
            // method must call the base.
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
