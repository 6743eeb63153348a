/*
 * Fills in and runs the end-of-level results popup. Init writes the header, the bonus and score
 * texts and the count-up target, then picks one of two button layouts from the level flags, a
 * constant and the download state. OnEnable and OnDisable bind the three button listeners and
 * create or destroy a hidden high-score banner instance. Init stores the high-score flag, and
 * OnIntroEnd or a tap that skips the intro reveals the banner. Each LateUpdate rescales the
 * collect group depending on whether the ad button is shown.
 */
using System;
using System.Diagnostics;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class MissionTallyPopup : ClosePopup {
	/// <summary>
	/// Scale of the collect-button group while the watch-ad button is active. m_buttonScaleNoAds is
	/// used when it is hidden.
	/// </summary>
	[Header("Layout")] [SerializeField] float m_buttonScaleDefault = .9f;
	[SerializeField] float m_buttonScaleNoAds = 1.2f;
	
	// INSPECTOR
	[HeaderAttribute("Mission Tally Popup")]
	[SerializeField] IconDatabase m_iconDatabase;
	[SerializeField] GameObject m_regularButtonsParent;
	[SerializeField] GameObject m_collectButtonParent;
	[SerializeField] GameObject m_highScoreBannerPrefab;
	[SerializeField] RectTransform m_highScoreBannerParent;
	[SerializeField] Image m_playButtonStreakImage;
	[SerializeField] Image m_collectButtonStreakImage;
	[SerializeField] Text m_subHeaderText;
	[SerializeField] Text m_levelBonusText;
	[SerializeField] Text m_shotsRemainingBonusText;
	[SerializeField] Text m_totalScore;
	[SerializeField] CountUpText m_totalBonusText;
	[SerializeField] Button m_collectButton;
	[SerializeField] Button m_watchAdButton;
	[SerializeField] Button m_playButton;
	
	[Header("Debug")]
	[SerializeField] GameObject m_debugPanel;
	[SerializeField] Text m_debugTargetWinRateText;

	//PRIVATES
	bool m_isHighScore;
	Animator m_highScoreBannerAnimator;
	
	// Events
	public event Action GoToCollectionEvent;
	public event Action PlayButtonClickedEvent;
	public event Action WatchAdClickedEvent;

	protected override void OnEnable() {
		base.OnEnable();

		if (m_collectButton) {
			m_collectButton.onClick.AddListener(HandleCollectButtonClick);
		}

		if (m_playButton) {
			m_playButton.onClick.AddListener(HandlePlayButtonClick);
		}

		if (m_watchAdButton) {
			m_watchAdButton.onClick.AddListener(HandleWatchAdButtonClick);
		}

		// A fresh banner copy is made on each enable and kept inactive until the intro ends or is
		// skipped. OnDisable destroys it.
		if (m_highScoreBannerPrefab != null) {
			GameObject bannerGO = Instantiate(m_highScoreBannerPrefab, m_highScoreBannerParent);
			bannerGO.SetActive(false);
			m_highScoreBannerAnimator = bannerGO.GetComponent<Animator>();
		}

		// Init does not touch the animator, so this reads the flag from the last Init call, or
		// false if Init has not run yet.
		if (animator != null) {
			animator.SetBool("HighScore", m_isHighScore);
		}
	}

	protected override void OnDisable() {
		if (m_collectButton) {
			m_collectButton.onClick.RemoveListener(HandleCollectButtonClick);
		}

		if (m_playButton) {
			m_playButton.onClick.RemoveListener(HandlePlayButtonClick);
		}

		if (m_watchAdButton) {
			m_watchAdButton.onClick.RemoveListener(HandleWatchAdButtonClick);
		}

		// Destroying the banner here keeps each enable/disable cycle at one banner copy under
		// m_highScoreBannerParent.
		if (m_highScoreBannerAnimator != null) {
			Destroy(m_highScoreBannerAnimator.gameObject);
		}

		base.OnDisable();
	}

	/// <summary>
	/// Each handler raises its event only when something has subscribed. With no subscribers a
	/// click does nothing.
	/// </summary>
	void HandleCollectButtonClick() {
		if (GoToCollectionEvent != null) {
			GoToCollectionEvent();
		}
	}

	void HandlePlayButtonClick() {
		if (PlayButtonClickedEvent != null) {
			PlayButtonClickedEvent();
		}
	}

	void HandleWatchAdButtonClick() {
		if (WatchAdClickedEvent != null) {
			WatchAdClickedEvent();
		}
	}

	/// <summary>
	/// Reveals the banner only after the intro animation finishes, so it does not appear over the
	/// pop-in.
	/// </summary>
	protected override void OnIntroEnd() {
		base.OnIntroEnd();
		if (m_isHighScore && m_highScoreBannerAnimator != null) {
			m_highScoreBannerAnimator.gameObject.SetActive(true);
		}
	}

	void UpdateDebugPanel(int targetWinRate) {
		bool enablePanel = false;
		m_debugPanel.SetActive(enablePanel);
		if (enablePanel) {
			string difficultyString = "EASY";
			if (targetWinRate <= 20) {
				difficultyString = "HARD";
			} else if (targetWinRate <= 49) {
				difficultyString = "MEDIUM";
			}
			m_debugTargetWinRateText.text = string.Format("Target Win Rate: {0} ({1})", targetWinRate, difficultyString);
		}
	}
	
	public void Init(int levelNumber, bool isMissionLevel, int streakLevel, int levelBerryBonus, int shotsRemainingBerryBonus, int totalScore, bool isHighScore, bool isMinimapLevel, bool isHeftyLevel, 
		int targetWinRate, bool adActive) {
		UpdateDebugPanel(targetWinRate);
		
		// Level 0, minimap and hefty levels get the generic localized header. Other levels show
		// the localized "Level" text, a space and the number, such as level 42 giving that text
		// followed by " 42".
		if (levelNumber == 0 || isMinimapLevel || isHeftyLevel) {
			m_subHeaderText.text = Localization.GetText("Mission_LevelEnd_Header");
		} else {
			m_subHeaderText.text = Localization.GetText("Level") + " " + levelNumber;
		}
		
		// Display the correct button
		m_collectButtonStreakImage.gameObject.SetActive(false);
		m_playButtonStreakImage.gameObject.SetActive(false);
		m_watchAdButton.gameObject.SetActive(false);

		Sprite streakSprite = m_iconDatabase.GetIconForStreak(streakLevel);

		// If the constants have not loaded, the collect-only layout is used.
		string levelEndAction = "B"; // Default to B
		if (GameConstants.ConstantsLoaded) {
			levelEndAction = GameConstants.GetString("LEVEL_END_ACTION");
		}

		// N0 adds group separators and no decimals, so 12345 shows as "12,345" in a culture that
		// groups with commas.
		m_levelBonusText.text = levelBerryBonus.ToString("N0");
		m_shotsRemainingBonusText.text = shotsRemainingBerryBonus.ToString("N0");
		// The counter animates toward the sum of both bonuses, for example 500 + 120 giving 620.
		m_totalBonusText.SetTargetValue(levelBerryBonus + shotsRemainingBerryBonus);
		m_totalScore.text = totalScore.ToString("N0");

		m_isHighScore = isHighScore;

		EssentialCDNFilesPopupFlowController essentialCDNFilesPopupFlowController = new EssentialCDNFilesPopupFlowController();
		// Only true when decoration bundles are required and the essential files are not all
		// downloaded yet. In that case the play button is withheld.
		bool awaitingSimpleDownload = essentialCDNFilesPopupFlowController.AreDecorationAssetBundlesRequired() && !EssentialCDNFilesManager.AreAllFilesDownloaded;

		// If the current mission is Option B, or if it is a hard level, then we want to have a collect button.
		// Otherwise, we should always see the Play and Collect buttons
		if (isMissionLevel || levelEndAction == "B" || isHeftyLevel || isMinimapLevel || awaitingSimpleDownload) {
			m_collectButtonParent.SetActive(true);
			m_regularButtonsParent.SetActive(false);
			// The watch-ad button can appear only in the collect-only layout. The regular layout
			// leaves it hidden.
			m_watchAdButton.gameObject.SetActive(adActive);
			if (streakSprite != null) {
				m_collectButtonStreakImage.gameObject.SetActive(true);
				m_collectButtonStreakImage.sprite = streakSprite;
			}
		} else {
			m_regularButtonsParent.SetActive(true);
			m_collectButtonParent.SetActive(false);
			if (streakSprite != null) {
				m_playButtonStreakImage.gameObject.SetActive(true);
				m_playButtonStreakImage.sprite = streakSprite;
			}
		}
	}

	protected override void Update() {
		base.Update();

		// Any click or touch during the intro skips it. It stops the count-up, jumps the popup to
		// its idle state and shows the banner at once.
		if (isTransitioningIn) {
			if (Input.GetMouseButtonDown(0) || Input.touchCount > 0) {
				isTransitioningIn = false;
				m_totalBonusText.Counting = false;
				animator.Play("PopIdle");
				if (m_highScoreBannerAnimator != null && m_isHighScore) {
					m_highScoreBannerAnimator.gameObject.SetActive(true);
					m_highScoreBannerAnimator.Play("Idle");
				}
			}
		}
	}
	
	void LateUpdate() {
		UpdateButtonLayout();
	}
	
	protected void UpdateButtonLayout() {
		RectTransform buttonsRT = m_collectButtonParent.transform as RectTransform;
		// activeSelf is the ad button's own flag, set in Init. Hidden gives m_buttonScaleNoAds
		// (1.2 by default), shown gives m_buttonScaleDefault (0.9).
		float buttonScale = m_watchAdButton.gameObject.activeSelf == false ? m_buttonScaleNoAds : m_buttonScaleDefault;
		buttonsRT.localScale = Vector3.one * buttonScale;
	}
}
