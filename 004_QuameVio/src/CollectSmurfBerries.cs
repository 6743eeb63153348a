/*
 * Shows a HUD button whose visibility tracks a smurfberry harvest cooldown, and runs the harvest
 * popup and reward when it is pressed. Start begins a loop that polls every 0.2 s and turns this
 * object on or off depending on whether the cooldown has elapsed since the saved last-collection
 * time. A click opens the harvest sequence popup. Its DoneAction grants a random berry amount,
 * stamps the collection time and saves. ShowFTUE adds a guided entry: an optional notice popup,
 * then a scrim and a tutorial button that feeds into the same click path.
 */
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CollectSmurfBerries : MonoBehaviour
{
    [SerializeField] private Button m_smurfBerriesButton;
    [SerializeField] private Button m_smurfBerryFtueButton;
    [SerializeField] private Text m_smurfBerryText;
    [SerializeField] private GameObject m_scrim;

    private QuameVio.Popups.IPopupService m_popupService;
    private SmurfsSaveService m_saveService;
    private SmurfberryHarvestSequencePopup m_sequencePopup;
    private ConfirmPopup m_confirmPopup;
    /// <summary>
    /// Handle of the polling loop, kept so OnDestroy can stop it on CoroutineRunner; null when no
    /// loop was started.
    /// </summary>
    private Coroutine m_activeCoroutine = null;

    private void Awake()
    {
        m_popupService = NewPopupService.Instance;
        m_saveService = SmurfsSaveService.Instance;
        m_smurfBerriesButton.onClick.AddListener(OnCollectSmurfBerryButtonClicked);
    }

    private void Start()
    {
        m_scrim.SetActive(false);
        
        // Polling only starts when highestLevelCompletedIndex is 0 or higher; otherwise the button
        // is hidden for the whole scene.
        if (m_saveService.playerData.highestLevelCompletedIndex + 1 >= 1)
        {
            // The loop runs on CoroutineRunner rather than on this component, so it keeps polling
            // after CheckIfCollectAvailable deactivates this object.
            m_activeCoroutine = CoroutineRunner.Instance.StartCoroutine(HudUpdate());
        }
        else
        {
            m_activeCoroutine = null;
            gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
	    if((CoroutineRunner.Instance != null) && (m_activeCoroutine != null))
            CoroutineRunner.Instance.StopCoroutine(m_activeCoroutine);
    }

    /// <summary>
    /// Never exits on its own; it ends only when OnDestroy stops it.
    /// </summary>
    private IEnumerator HudUpdate()
    {
        while(true)
        {
            CheckIfCollectAvailable();
            yield return new WaitForSeconds( 0.2f );
        }
    }

    private void CheckIfCollectAvailable()
    {
        // Available once the last collection time plus the configured minutes has been reached:
        // collected at time t with a 60-minute setting, the button shows from t + 60 minutes.
        DateTimeOffset refreshTime = m_saveService.playerData.smurfBerriesLastCollectedTime.AddMinutes( GameConstants.GetInt("SMURFBERRIES_REFRESH_DURATION_IN_MINUTES") );
        bool isAvailable = refreshTime <= DateTimeOffset.Now;

	    // SetActive is called only when the state differs, so each 0.2 s poll does nothing while
	    // the state is unchanged.
	    if ( isAvailable && !gameObject.activeSelf )
		    gameObject.SetActive( true );
	    else if( !isAvailable && gameObject.activeSelf )
		    gameObject.SetActive( false );
    }

    private void OnCollectSmurfBerryButtonClicked()
    {
        // A non-null popup means a harvest sequence is already open, so repeated clicks are
        // ignored until it finishes.
        if (m_sequencePopup == null)
        {
	        m_scrim.SetActive(false);
            m_sequencePopup = NewPopupService.Instance.GetPopup<SmurfberryHarvestSequencePopup>( "SmurfberryHarvestSequencePopup" );
            m_sequencePopup.DoneAction += OnCollectSmurfBerrySequenceDone;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue( m_sequencePopup );
        }
    }

    private void OnCollectSmurfBerrySequenceDone()
    {
        // Unsubscribing and clearing the reference lets the next click open a fresh popup instead
        // of being blocked by the guard.
        m_sequencePopup.DoneAction -= OnCollectSmurfBerrySequenceDone;
        NewPopupService.Instance.ClosePopup( m_sequencePopup );
        m_sequencePopup = null;

        // The integer overload of Random.Range excludes the maximum: with 3 and 6 the reward is 3,
        // 4 or 5.
        int count = UnityEngine.Random.Range(GameConstants.GetInt("SMURFBERRIES_MIN_REWARD_AMOUNT"), GameConstants.GetInt("SMURFBERRIES_MAX_REWARD_AMOUNT"));
        SmurfInventory.AddBerries(count,BerryEffector.BUSH);
        // Resetting the timestamp restarts the cooldown, so the next poll hides the button.
        m_saveService.playerData.smurfBerriesLastCollectedTime = DateTimeOffset.Now;

        if (!m_saveService.playerData.smurfberryFTUEShown)
        {
	        m_saveService.playerData.smurfberryFTUEShown = true;
        }
        m_saveService.Save();
    }
    
    public void ShowFTUE()
    {
	    // Players who have shopFTUEPopupShown set first see a notice popup; the berry tutorial
	    // starts only after it is confirmed.
	    if (m_saveService.playerData.shopFTUEPopupShown)
	    {
		    m_confirmPopup = NewPopupService.Instance.GetPopup<ConfirmPopup>( "SmurfberryNoticePopup" );
		    NewPopupService.Instance.OpenAndGoToFrontOfQueue(m_confirmPopup);
		    m_confirmPopup.ConfirmEvent += OnDoneNoticeFTUE;
	    }
	    else
	    {
		    StartBerryFTUE();
	    }
    }
    
    private void OnDoneNoticeFTUE()
    {
	    m_confirmPopup.ConfirmEvent -= OnDoneNoticeFTUE;
	    NewPopupService.Instance.ClosePopup( m_confirmPopup );
	    m_confirmPopup = null;
	    
	    StartBerryFTUE();
    }
    
    private void StartBerryFTUE()
    {   
	    m_scrim.SetActive(true);
	    
	    // The listener is removed again in HandleFtueButtonPressed, so each tutorial run adds
	    // exactly one handler.
	    m_smurfBerryFtueButton.onClick.AddListener(HandleFtueButtonPressed);
    }

    public void HandleFtueButtonPressed()
    {
	    m_scrim.SetActive(false);
	    
	    m_smurfBerryFtueButton.onClick.RemoveListener(HandleFtueButtonPressed);
	    
	    // Goes through the normal click path, so the open-popup guard and reward logic also apply
	    // to the tutorial.
	    OnCollectSmurfBerryButtonClicked();
    }
}
