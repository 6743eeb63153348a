/*
 * Fills the Text on this object with the localized string for id, formatted with the fields array,
 * then rescales the text. Start refreshes the text before calling the base Start.
 */
namespace QuameVio.Frameworks.Localization
{
    using UnityEngine;
    using UnityEngine.UI;

    // Setup to have tags and localizations pushed to them
    public class TextWithFieldLocalizer : BaseLocalizer
    {
        private Text m_text;
        public string[] fields = new string[0];

        /// <summary>
        /// Fetches the Text once and caches it. When there is none, every read logs an error and
        /// returns null.
        /// </summary>
        private Text text
        {
            get
            {
                if (m_text == null)
                {
                    m_text = GetComponent<Text>();
                }

                if (m_text == null)
                {
                    Debug.LogError("EmojiPopTextLocalizer is on this game object but it has no text component - " + gameObject.name);
                }

                return m_text;
            }
        }

        protected override void Start()
        {
            PushRefresh();
            base.Start();
        }

        // DEBUG
        [ContextMenu("update text")]
        public void PushRefresh()
        {
            RefreshText();
        }

        override public void RefreshText()
        {
            // Each entry of fields fills the placeholder with its index: with "Level {0} of {1}"
            // and fields "3", "10", the text reads "Level 3 of 10". A placeholder past the end of
            // fields makes string.Format throw a FormatException.
            text.text = string.Format(Localization.GetText(id), fields);
            QuameVio.UI.DynamicTextScaleExtentions.UpdateTextScale(text);
        }
    }
}
