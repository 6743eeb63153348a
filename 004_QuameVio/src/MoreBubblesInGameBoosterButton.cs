/*
 * Shows a booster quantity as a "+N" label and hides the art object while the button is locked.
 * OnClick passes clicks to Clicked subscribers only when the button is unlocked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MoreBubblesInGameBoosterButton : MonoBehaviour
{
    public event Action Clicked;

    [SerializeField] private GameObject m_artObject;
    [SerializeField] private Text m_bubbleQuantity;

    private int m_displayedQuantity;
    private bool m_islocked;

    public int DisplayedQuantity
    {
        get { return m_displayedQuantity; }
        set
        {
            // The value is stored even when no label is assigned, so the getter stays accurate.
            // For example, 5 is shown as "+5".
            m_displayedQuantity = value;
            if (m_bubbleQuantity != null)
            {
                m_bubbleQuantity.text = string.Format("+{0}", m_displayedQuantity);
            }
        }
    }
    public bool IsLocked
    {
        get { return m_islocked; }
        set
        {
            m_islocked = value;
            if (m_artObject != null)
            {
                m_artObject.SetActive(!value);
            }
        }
    }

    /// <summary>
    /// A locked button or one with no subscribers swallows the click without an error.
    /// </summary>
    public void OnClick()
    {
        if (!m_islocked && Clicked != null)
        {
            Clicked();
        }
    }
}
