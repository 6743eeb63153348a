/*
 * Puts the localized string for id into a composite format, optionally upper-cases the result, and
 * writes it to a UI Text. It refreshes when id, format, the language or inspector values change.
 * Format errors blank the text instead of propagating.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Frameworks.Localization
{
    public class StringFormattedUITextLocalizer : BaseLocalizer
    {
        [SerializeField]
        private bool m_allCaps;
        [SerializeField]
        private string m_format = "{0}";

        private Text m_text;

        private Text text
        {
            get
            {
                // The Text component is looked up once and cached; Unity's null check repeats the
                // lookup while it is missing or destroyed.
                if(m_text == null)
                {
                    m_text = GetComponent<Text>();
                }
                return m_text;
            }
        }

        public string format
        {
            get
            {
                return m_format;
            }
            set
            {
                // Assigning the same format again skips the refresh.
                if(m_format != value)
                {
                    m_format = value;

                    RefreshText();
                }
            }
        }

        public override void RefreshText()
        {
            if (text == null)
            {
                var parentName = (transform.parent != null) ? transform.parent.name : "null";
                Debug.LogWarning("UITextLocalizer was not able to find a UnityEngine.UI.Text on " + name + " to localize. The parent of this GameObject is " + parentName);
            }
            else
            {
                string localizedText = Localization.GetText(id);
                // A null lookup result becomes an empty string, so the format still runs, with an
                // empty argument.
                localizedText = !string.IsNullOrEmpty(localizedText) ? localizedText : string.Empty;
                try
                {
                    if (m_allCaps)
                    {
                        // Upper-casing covers the whole formatted string, literals included:
                        // format "Score: {0}" with text "high" gives "Score: HIGH".
                        text.text = string.Format(m_format, localizedText).ToUpper();
                    }
                    else
                    {
                        text.text = string.Format(m_format, localizedText);
                    }
                }
                catch (System.Exception e)
                {
                    // Only one argument is supplied, so a format such as "{1}" throws
                    // FormatException; the text is cleared and a warning is logged.
                    if (e is System.FormatException)
                    {
                        text.text = string.Empty;
                        Debug.LogWarning("StringFormattedUITextLocalizer: invalid format! Setting localized text to empty (\"\"). GameObject name: " + name + ".");
                    }
                    else if (e is System.IndexOutOfRangeException && Application.isEditor)
                    {
                        // In the editor this exception clears the text without logging; in a
                        // player it is rethrown like any other exception.
                        text.text = string.Empty;
                    }
                    else
                    {
                        throw e;
                    }
                }
            }
        }

        private void OnValidate()
        {
            // Runs in the editor when serialized values change, so the inspector preview updates
            // immediately.
            RefreshText();
        }
    }
}
