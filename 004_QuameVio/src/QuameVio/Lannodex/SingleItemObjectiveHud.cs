/*
 * Displays one item objective as an icon and a "completed / required" counter. Each quantity
 * setter stores its value and rebuilds the text straight away, so setting either property alone
 * refreshes the label. The three SetAs methods only swap the icon sprite and leave the text as it
 * is.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
    public class SingleItemObjectiveHud : MonoBehaviour
    {
        int m_completedQuantity;
        int m_requiredQuantity;

        [SerializeField] Image m_objectiveImage;
        [SerializeField] Text m_objectiveText;
        [SerializeField] Sprite m_fuzzleIcon;
        [SerializeField] Sprite m_rainbowChestIcon;
        [SerializeField] Sprite m_smurfetteIcon;

        #region Properties

        /// <summary>
        /// Returns the RectTransform of the objective image, not of this component.
        /// </summary>
        public RectTransform iconTransform
        {
            get
            {
                return m_objectiveImage.rectTransform;
            }
        }

        public int completedQuantity
        {
            get { return m_completedQuantity; }
            set
            {
                m_completedQuantity = value;
                UpdateObjectiveText();
            }
        }

        public int requiredQuantity
        {
            get { return m_requiredQuantity; }
            set
            {
                m_requiredQuantity = value;
                UpdateObjectiveText();
            }
        }

        #endregion

        public void SetAsFuzzle()
        {
            m_objectiveImage.sprite = m_fuzzleIcon;
        }

        public void SetAsRainbowChest()
        {
            m_objectiveImage.sprite = m_rainbowChestIcon;
        }

        public void SetAsSmurfette()
        {
            m_objectiveImage.sprite = m_smurfetteIcon;
        }

        #region Private

        void UpdateObjectiveText()
        {
            // With completedQuantity 2 and requiredQuantity 5 this shows "2 / 5"; the values are
            // not clamped, so a count above the required one is shown as it is.
            m_objectiveText.text = completedQuantity + " / " + requiredQuantity;
        }

        #endregion
    }
}
