/*
 * Placeholder row for a locked quest slot. It labels itself with the required unlock level and,
 * when clicked, opens a tooltip just above itself with that level filled in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QuameVio.Frameworks.Localization;
using QuameVio.ToolTips;

namespace QuameVio.Lannodex
{
    public class LockedQuestItem : MonoBehaviour
    {
        [SerializeField]
        private Button m_button = null;
        [SerializeField]
        private Text m_text = null;        

        void Start()
        {
            m_button.onClick.AddListener(OnClicked);
            m_text.text = Localization.GetText("Level") + " " + QuestManager.GetRequiredLevelToUnlock().ToString();
        }

        private void OnDestroy()
        {
            // Unity's object check also treats an already destroyed button as absent, so the
            // listener is removed only while the button still exists.
            if(m_button)
            {
                m_button.onClick.RemoveListener(OnClicked);
            }
        }

        private void OnClicked()
        {
            ToolTipText toolTipText = ToolTipService.instance.GetToolTip<ToolTipText>("QuestLockedToolTip");
            toolTipText.toolTipText.fields = new string[] { QuestManager.GetRequiredLevelToUnlock().ToString() };
            toolTipText.toolTipText.id = "DecorationSubTabLocked_Text";
            // An offset of 0.5 world units upward places the tooltip above the item.
            ToolTipService.instance.OpenAt(toolTipText, transform.position + new Vector3(0, 0.5f, 0));
        }
    }
}
