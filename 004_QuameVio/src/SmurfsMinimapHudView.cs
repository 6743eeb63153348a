/*
 * A minimap HUD view that forwards the no-hearts popup to the collection HUD manager. It opens a
 * quest progress tooltip, showing old and new progress against the goal, whenever the quest
 * manager reports a change. RefreshView subscribes to the static quest event, and OnDestroy
 * removes the handler.
 */
using QuameVio.Minimap;
using UnityEngine;

public class SmurfsMinimapHudView : MonoMinimapHudView
{
    [SerializeField] private QuameVio.Lannodex.CollectionHudManager m_collectionHudManager;
    protected override void RefreshView()
    {
        // Removing before adding keeps a single subscription however often RefreshView runs. The
        // event is static, so the removal in OnDestroy is what stops it from calling this view
        // after it is destroyed.
        QuameVio.Lannodex.QuestManager.QuestProgressChangeEvent -= QuestManagerOnQuestProgressChangeEvent;
        QuameVio.Lannodex.QuestManager.QuestProgressChangeEvent += QuestManagerOnQuestProgressChangeEvent;
    }

    protected override void RefreshProperty(string key)
    {
    }

    public override void OpenNoHeartsPopup()
    {
        // Does nothing when no collection HUD manager is assigned.
        if (m_collectionHudManager != null)
        {
            m_collectionHudManager.OpenNoHeartsPopup();
        }
    }

    private void OnDestroy()
    {
        QuameVio.Lannodex.QuestManager.QuestProgressChangeEvent -= QuestManagerOnQuestProgressChangeEvent;
    }

    private void QuestManagerOnQuestProgressChangeEvent(QuameVio.Lannodex.Quest questData, int oldProgress, int newProgress)
    {
        QuameVio.Lannodex.QuestProgressToolTip tooltip = QuameVio.ToolTips.ToolTipService.instance.GetToolTip<QuameVio.Lannodex.QuestProgressToolTip>("QuestProgressToolTip");
        tooltip.InitData(new QuameVio.Lannodex.QuestProgressToolTipData(oldProgress, newProgress, questData.questData.goalAmount, questData.questData.titleLocalizationId));
        QuameVio.ToolTips.ToolTipService.instance.Open(tooltip);
    }
}
