/*
 * Shows a reward's icon and quantity. UpdateData hides the HUD for a null reward, and otherwise
 * sets the quantity text and assigns itemId. The itemId setter resolves the sprite: NPC ids use
 * the NPC's bubble icon name, and other ids try the icon database, then a Resources sprite under
 * MissionItemSprites, then the generic bubble icon.
 */
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SingleItemRewardHud : MonoBehaviour
    {
        [SerializeField] private Image m_rewardImage;
        [SerializeField] private Text m_rewardQty;
        [SerializeField] private IconDatabase m_iconDatabase;
        [SerializeField] private SmurfDatabase m_smurfDatabase;

        private string m_itemId;
        public string itemId
        {
            get { return m_itemId; }
            set
            {
                m_itemId = value;
                Sprite sprite = null;

                // With no SmurfDatabase, only a warning is logged and sprite stays null, so the
                // error branch below runs.
                if (m_smurfDatabase == null)
                {
                    Debug.LogWarning($"Missing SmurfDatabase on the SingleItemRewardHud {name}");
                } 
                else if (m_smurfDatabase.NpcExists(m_itemId))
                {
                    sprite = m_iconDatabase.GetIcon(m_smurfDatabase.GetBubbleIconName(m_itemId));
                }
                else
                {
                    sprite = m_iconDatabase.GetIcon(m_itemId);
                    if (sprite == null)
                    {
                        sprite = Resources.Load<Sprite>("MissionItemSprites/" + m_itemId);
                        if (sprite == null)
                            sprite = m_iconDatabase.GetIcon("smurfBubble"); //Use the generic bubble icon if all else fails.
                    }
                }

                // On failure the new id is still stored, but the image keeps whatever sprite it
                // showed before.
                if (sprite == null)
                {
                    LogIt.Error(nameof(SingleItemRewardHud), $"Unable to find an icon for {m_itemId}");
                    return;
                }
                
                m_rewardImage.sprite = sprite;
            }

        }

        public void UpdateData(BoosterTouple boosterTouple)
        {
            if (boosterTouple == null)
            {
                gameObject.SetActive(false);
                return;
            }
            
            if (string.IsNullOrEmpty(boosterTouple.NPCID))
            {
                // Without an NPC id, the booster's string form is the icon id; a quantity of 3
                // shows as "X3".
                itemId = boosterTouple.booster.ToString();
                m_rewardQty.text = "X" + boosterTouple.quantity;
            }
            else 
            {
                itemId = boosterTouple.NPCID;
                m_rewardQty.text = "X" + boosterTouple.quantity;
            }
        }
    }
}
