/*
 * Shows a collect-items goal for collection levels that are not boss levels, with completed and
 * required counts and one of three icons chosen from the level. Setup does nothing for a shooter
 * that is not a SmurfsBubbleShooter. IncrementProgress then adds one for each collected item.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class GameplayItemObjectiveHud : MonoBehaviour
    {
        [SerializeField]
        public SingleItemObjectiveHud m_objectiveHud;

        public void Setup(QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
        {
            SmurfsBubbleShooter lannodexBubbleShooter = bubbleShooter as SmurfsBubbleShooter;
            if (lannodexBubbleShooter != null)
            {
                ILevelData lData = lannodexBubbleShooter.levelData;

                bool displayItemGoal = lannodexBubbleShooter.isCollectionLevel && !IsBossLevel(lData);
                if (!displayItemGoal)
                {
                    Hide();
                }
                else
                {
                    Show();
                    m_objectiveHud.completedQuantity = 0;
                    m_objectiveHud.requiredQuantity = lannodexBubbleShooter.collectionGoalCount;
                    // A rainbow chest level uses the Smurfette icon when levelIndex is -1 and the
                    // rainbow chest icon otherwise. Levels without a rainbow chest use the Fuzzle
                    // icon.
                    if (lannodexBubbleShooter.hasRainbowChest)
                    {
                        if (lannodexBubbleShooter.levelIndex == -1)
                        {
                            m_objectiveHud.SetAsSmurfette();
                        }
                        else
                        {
                            m_objectiveHud.SetAsRainbowChest();
                        }
                    }
                    else
                    {
                        m_objectiveHud.SetAsFuzzle();
                    }
                }
            }
        }

        private void Show()
        {
            m_objectiveHud.gameObject.SetActive(true);
        }

        private void Hide()
        {
            m_objectiveHud.gameObject.SetActive(false);
        }

        /// <summary>
        /// Game modes are compared as enum names, so the level data must store the exact BossOnly
        /// or BossWithNpc name.
        /// </summary>
        private bool IsBossLevel(ILevelData lData)
        {
            return (lData.GameMode == GameMode.BossOnly.ToString() || lData.GameMode == GameMode.BossWithNpc.ToString());
        }

        public void IncrementProgress()
        {
            m_objectiveHud.completedQuantity += 1;
        }

        /// <summary>
        /// Every item maps to the same icon, and itemId is not consulted.
        /// </summary>
        public RectTransform GetItemTransform(string itemId)
        {
            return m_objectiveHud.iconTransform;
        }
    }
}
