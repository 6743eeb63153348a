/*
 * Fills one booster slot. UpdateData looks up the booster's sprite in the icon database by booster
 * type and writes its quantity as text, so a quantity of 3 shows "x 3".
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class BoosterInfoHud : MonoBehaviour
    {
        [SerializeField]
        Image m_boosterImageIcon;
        [SerializeField]
        Text m_boosterQty;

        [SerializeField]
        IconDatabase m_iconDatabase;

        public void UpdateData(BoosterTouple boosterTouple)
        {
            m_boosterImageIcon.sprite = m_iconDatabase.GetIcon (boosterTouple.booster);
            m_boosterQty.text = "x " + boosterTouple.quantity;
           
        }
    }
}
