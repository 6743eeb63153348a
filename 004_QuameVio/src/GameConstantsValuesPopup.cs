/*
 * Builds, once on Start, a scrolling list that shows every value held in GameConstants. Each of
 * four sections gets a heading row from m_titleTouplePrefab, then one key/value row per entry from
 * m_textTouplePrefab, all parented under m_container in this order: integers, strings, floats,
 * then IAP coin packs. Rows appear in each collection's enumeration order.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameConstantsValuesPopup : ClosePopup
{
    [SerializeField]
    TextTouple m_textTouplePrefab;
    [SerializeField]
    Transform m_container;
    [SerializeField]
    Text m_titleTouplePrefab;
    List<TextTouple> m_toupleList;
    private void Start()
    {
        // Rows created here are kept so they can be reached later; headings are not added.
        m_toupleList = new List<TextTouple>();
        // The one Text variable is reused for each section heading as it is created.
        Text text = Instantiate(m_titleTouplePrefab, m_container);
        text.text = "Integer Values";
        foreach (KeyValuePair<string, int> item in GameConstants.ints)
        {
            TextTouple tuple = Instantiate(m_textTouplePrefab, m_container);
            tuple.SetData(item.Key, item.Value.ToString());
            m_toupleList.Add(tuple);

        }

        text = Instantiate(m_titleTouplePrefab, m_container);
        text.text = "String Values";
        foreach (KeyValuePair<string, string> item in GameConstants.strings)
        {
            TextTouple tuple = Instantiate(m_textTouplePrefab, m_container);
            tuple.SetData(item.Key, item.Value);
            m_toupleList.Add(tuple);

        }

        text = Instantiate(m_titleTouplePrefab, m_container);
        text.text = "Float Values";
        foreach (KeyValuePair<string, float> item in GameConstants.floats)
        {
            TextTouple tuple = Instantiate(m_textTouplePrefab, m_container);
            // float.ToString() uses the current culture, so 1.5 may show as "1,5" on some devices.
            tuple.SetData(item.Key, item.Value.ToString());
            m_toupleList.Add(tuple);

        }

        text = Instantiate(m_titleTouplePrefab, m_container);
        text.text = "IAP Resource Values";
        foreach (IapResource item in GameConstants.CoinpackInfos)
        {
            TextTouple tuple = Instantiate(m_textTouplePrefab, m_container);
            // Each coin pack is keyed by its skuSuffix, and its value column shows the pack's own
            // ToString() text.
            tuple.SetData(item.skuSuffix, item.ToString());
            m_toupleList.Add(tuple);
        }
    }
}
