/*
 * Restores the loading popup's default background sprite and shows the default text, but only
 * while the flag reads false; the flag starts true.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPopup : AnimatorPopup
{
    [SerializeField] private UnityEngine.UI.Image m_backgroundImage;
    [SerializeField] private Sprite m_defaultScreen;
    [SerializeField] private GameObject m_defaultText;

    private bool m_isUsingDefault = true;
    public void SetAsDefaultScreen()
    {
        if (!m_isUsingDefault)
        {
            m_backgroundImage.sprite = m_defaultScreen;
            m_defaultText.SetActive(true);
            m_isUsingDefault = true;
        }
    }
}
