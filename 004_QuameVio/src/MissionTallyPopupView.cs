/*
 * Shows the end-of-mission popup for a completed level and forwards its button presses to an
 * IMissionTallyPopupViewModel. Assigning ViewModel redraws the sub header, picks one of two button
 * groups and places the streak crown. Listeners are attached in OnEnable and detached in
 * OnDisable, and each handler makes a single view-model call.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using DG.Tweening;
using QuameVio;
using QuameVio.Frameworks.Localization;

public class MissionTallyPopupView : ClosePopup, IView<IMissionTallyPopupViewModel> {
	[SerializeField]
	private Text m_subHeaderText;

	[SerializeField]
	private GameObject m_regularButtonsParent;

	[SerializeField]
	private GameObject m_collectButtonParent;

	[SerializeField]
	private Button m_homeButton;

	[SerializeField]
	private Button m_collectButton;

	[SerializeField]
	private Button m_shareButton;

	[SerializeField]
	private Button m_playButton;

	[SerializeField]
	private Image m_playButtonStreakImage;

	[SerializeField]
	private Image m_collectButtonStreakImage;

	[SerializeField]
	private GameObject m_alertBadgeObject;

	private IMissionTallyPopupViewModel m_viewModel;

	public IMissionTallyPopupViewModel ViewModel {
		private get {
			return m_viewModel;
		}
		// Every assignment redraws at once, so the serialized references must be wired first;
		// assigning null throws as soon as RefreshView reads from it.
		set {
			m_viewModel = value;
			RefreshView();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Buttons left unassigned are skipped. OnDisable removes the same handlers, so disabling
		// and re-enabling does not stack duplicates.
		if (m_homeButton)
			m_homeButton.onClick.AddListener(HandleHomeButtonClick);
		if (m_collectButton)
			m_collectButton.onClick.AddListener(HandleCollectButtonClick);
		if (m_shareButton)
			m_shareButton.onClick.AddListener(HandleShareButtonClick);
		if (m_playButton)
			m_playButton.onClick.AddListener(HandlePlayButtonClick);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if(m_homeButton)
			m_homeButton.onClick.RemoveListener(HandleHomeButtonClick);
		if(m_collectButton)
			m_collectButton.onClick.RemoveListener(HandleCollectButtonClick);
		if(m_shareButton)
			m_shareButton.onClick.RemoveListener(HandleShareButtonClick);
		if(m_playButton)
			m_playButton.onClick.RemoveListener(HandlePlayButtonClick);
	}

	protected override void OnCloseClicked()
	{
		base.OnCloseClicked ();
		// Closing leads to the same view-model call as the home and collect buttons.
		this.ViewModel.GotoCollection ();
	}

	private void HandleHomeButtonClick()
	{
		this.ViewModel.GotoCollection ();
	}

	private void HandleCollectButtonClick()
	{
		this.ViewModel.GotoCollection ();
	}

	private void HandleShareButtonClick()
	{
		this.ViewModel.HandleShareButtonClick ();
	}

	private void HandlePlayButtonClick()
	{
		this.ViewModel.GotoNextLevel ();
	}

	private void RefreshView ()
	{
		// A level above zero fills the localized format with its number, so 12 is inserted into
		// the description; zero or below uses the separate Level0 text.
		m_subHeaderText.text = this.ViewModel.LevelNumberCompleted > 0 ? string.Format (Localization.GetText ("Mission_LevelEnd_Description"), this.ViewModel.LevelNumberCompleted) : Localization.GetText ("Mission_LevelEnd_Description_Level0");

		// Both crowns are hidden first so that a crown shown by an earlier refresh cannot linger.
		m_collectButtonStreakImage.gameObject.SetActive (false);
		m_playButtonStreakImage.gameObject.SetActive (false);

		Sprite streakCrown = this.ViewModel.GetStreakCrown ();

		string actionAfterMission = "CONTROL";			//This should be set in the game constants with a key of LEVEL_END_ACTION
		if (GameConstants.ConstantsLoaded) {
			actionAfterMission = GameConstants.GetString ("LEVEL_END_ACTION");
		}

		// The collect group is shown when the unlock flag is set or the constant equals "B", and
		// the regular group otherwise. The crown goes on the button of whichever group is active.
		if(this.ViewModel.IsMivilinUnlocked || actionAfterMission == "B"){
			m_collectButtonParent.SetActive(true);
			m_regularButtonsParent.SetActive(false);
			
			if(streakCrown!=null)
			{
				m_collectButtonStreakImage.gameObject.SetActive (true);
				m_collectButtonStreakImage.sprite = streakCrown;
			}
		}else{
			m_regularButtonsParent.SetActive(true);
			m_collectButtonParent.SetActive(false);
			if(streakCrown!=null)
			{
				m_playButtonStreakImage.gameObject.SetActive (true);
				m_playButtonStreakImage.sprite = streakCrown;
			}
		}

		// The badge is hidden on every refresh, whatever the view model holds.
		m_alertBadgeObject.SetActive (false);
	}
}
