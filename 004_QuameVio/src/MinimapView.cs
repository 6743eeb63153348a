/*
 * Forwards play-button clicks to the view model, and redraws the prize window when the base view
 * asks for a full refresh. The click listener exists only while the component is enabled: OnEnable
 * adds it and OnDisable removes it. A missing button is logged instead of subscribed.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Windowing;

public class MinimapView : BaseView<IMinimapViewModel>
{
    #region UNITY EDITOR FIELDS

    [SerializeField]
    Button m_playButton;
    [SerializeField]
    Image[] m_prizeWindowImages;
    [SerializeField]
    Text[] m_prizeWindowQuantityTexts;
    [SerializeField]
    ScriptableObjectIconDatabase m_iconDatabase;

    #endregion

    IIconDatabase IconDatabase
    {
        get
        {
            return m_iconDatabase;
        }
    }

    void OnEnable()
    {
        if (m_playButton == null)
        {
            LogIt.Error(this, "null m_playButton");
        }
        else
        {
            m_playButton.onClick.AddListener(HandlePlayButtonClicked);
        }
    }

    void OnDisable()
    {
        if (m_playButton != null)
        {
            m_playButton.onClick.RemoveListener(HandlePlayButtonClicked);
        }
    }

    void HandlePlayButtonClicked()
    {
        ViewModel.HandlePlayButtonClicked();
    }

    #region View

    private void RefreshPrizeWindow()
    {
        RefreshPrizeImages();
        RefreshPrizeQuantities();
    }

    void RefreshPrizeImages()
    {
    }

    private void RefreshPrizeQuantities()
    {
    }

    protected override void RefreshView()
    {
        RefreshPrizeWindow();
    }

    /// <summary>
    /// Single-property updates are not handled here. Every key is logged as an error and the view
    /// stays as it was.
    /// </summary>
    protected override void RefreshProperty(string key)
    {
        LogIt.Error(this, "Ignoring key " + key);
    }

    #endregion
}
