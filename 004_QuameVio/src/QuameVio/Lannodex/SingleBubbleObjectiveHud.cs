/*
 * Shows how many of an objective are left. Setting quantityLeft stores the count and rewrites the
 * label at once, as the number, a space and the localized "left_text" string.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
    public class SingleBubbleObjectiveHud : MonoBehaviour
    {
        [SerializeField] Text m_objectiveText;

        int m_quantityLeft;

        public int quantityLeft
        {
            get { return m_quantityLeft; }
            set
            {
                m_quantityLeft = value;

                UpdateObjectiveText();
            }
        }

        #region
        
        void UpdateObjectiveText()
        {
            m_objectiveText.text = quantityLeft + " " + Localization.GetText("left_text");
        }

        #endregion
    }
}
