/*
 * Fills a fixed row of booster slots for a bundle. SetData hides every slot, then SetBoosters
 * places the non-heart boosters from left to right, taking icons from the root button's icon
 * database and writing "x"-prefixed quantities. SetHearts then puts any heart entry in the last
 * slot. Because SetHearts runs second, a heart entry takes the last slot even if SetBoosters had
 * already filled it.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

public class CoinStoreButtonBundleBoosterBox : MonoBehaviour
{
    [SerializeField]
    protected CoinStoreButton m_rootButton;

    [SerializeField, Header("Boosters")]
    protected GameObject[] m_boosterRoot;

    [SerializeField]
    protected Image[] m_boosterIcons;

    [SerializeField]
    protected Text[] m_boosterQuantityText;

    public virtual void SetData(StoreItemData storeItemData)
    {
        // Clean the slot field
        for (int i = 0; i < this.m_boosterRoot.Length; i++)
        {
            this.m_boosterRoot[i].SetActive(false);
        }

        SetBoosters(storeItemData);
        SetHearts(storeItemData);
    }

    /// <summary>
    /// Hearts are skipped here; SetHearts shows them in the last slot afterwards.
    /// </summary>
    private void SetBoosters(StoreItemData storeItemData)
    {
        // cnt is the next free slot index. Boosters beyond the slot count are not shown.
        int cnt = 0;
        foreach (var slot in storeItemData.boosterQuantityData)
        {
            if (slot.Key == BoosterType.ExtraHearts || slot.Key == BoosterType.UnlimitedHearts)
            {
                continue;
            }

            if (cnt < m_boosterRoot.Length)
            {
                m_boosterRoot[cnt].SetActive(true);
                m_boosterIcons[cnt].sprite = m_rootButton.iconDatabase.GetIcon(slot.Key);
                m_boosterQuantityText[cnt].text = string.Format("x{0}", Localization.ConvertInt(slot.Value));
                cnt++;

                // If there are 4 booster contents on a 3 slot booster box
                // skip 3rd slot of the box so the 4th booster is on the 4th slot of the box
                if (storeItemData.boosterQuantityData.Count == 4 && cnt == 2)
                {
                    // The skip leaves slot index 2 empty, so the third booster placed lands at
                    // index 3. Count here includes heart entries.
                    cnt++;
                }
            }
        }
    }

    private void SetHearts(StoreItemData storeItemData)
    {
        // Hearts always go in the last slot. ExtraHearts wins if both heart kinds are present.
        int idx = m_boosterRoot.Length - 1;

        if (storeItemData.boosterQuantityData.ContainsKey(BoosterType.ExtraHearts))
        {
            m_boosterRoot[idx].SetActive(true);
            m_boosterQuantityText[idx].text = string.Format("x{0}", Localization.ConvertInt(storeItemData.boosterQuantityData[BoosterType.ExtraHearts]));
            m_boosterIcons[idx].sprite = m_rootButton.iconDatabase.GetIcon(BoosterType.ExtraHearts);
        }
        else if (storeItemData.boosterQuantityData.ContainsKey(BoosterType.UnlimitedHearts))
        {
            m_boosterRoot[idx].SetActive(true);
            // UnlimitedHearts is shown as a duration rather than a count. A value of 24 renders as
            // the localized number followed by the localized hours abbreviation, with no "x".
            m_boosterQuantityText[idx].text = string.Format("{0}{1}", 
                Localization.ConvertInt(storeItemData.boosterQuantityData[BoosterType.UnlimitedHearts]), 
                Localization.GetText("HoursAbbreviation"));
            m_boosterIcons[idx].sprite = m_rootButton.iconDatabase.GetIcon(BoosterType.UnlimitedHearts);
        }
        else
        {
            m_boosterRoot[idx].SetActive(false);
        }
    }
}
