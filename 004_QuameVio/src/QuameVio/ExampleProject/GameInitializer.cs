/*
 * Connects level selection on the world map with game startup. GameInitializer overrides the base
 * initializer's hooks. GetLevelData chooses where the level comes from, and InitializeGame or
 * InitalizeTestGame instantiates the matching prefab and passes it the level data, popup service
 * and HUD. WorldMap locks level buttons beyond the player's progress and opens the level info and
 * settings popups. On Play it stores the chosen index as the levelIndex configuration and loads
 * the gameplay scene.
 */
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.ExampleProject
{
	public class GameInitializer : BaseGameInitializer
	{
		[SerializeField]
		private QuameVio.Lannodex.SmurfsActualGame gamePrefab;

		[SerializeField]
		private TestGame testPrefab;
		
		[SerializeField]
		private HeartService m_monoHeartService;

		private IPopupService PopupService { get { return NewPopupService.Instance; } }

		protected override void InitializeGame(ILevelData lData)
		{
			var game = Instantiate(gamePrefab);
			
			int index = GetLevelConfiguration(levelIndexKey, 0);

			game.Init(index, lData, m_monoHeartService, PopupService, hud);
		}

		protected override void InitalizeTestGame(ILevelData lData)
		{
			var game = Instantiate(testPrefab);

			string levelFileName = GetLevelConfiguration<string>(levelAbsoluteFilepathKey, null);
	
			game.Init(levelFileName, lData, PopupService, hud);
		}

		/// <summary>
		/// The test game loads its level file; the normal game the level after the configured index from the level database.
		/// </summary>
		protected override ILevelData GetLevelData()
		{
			if (GetLevelConfiguration(isTestingKey, false))
			{
				ILevelData levelData;
				LevelLoader.Instance.TryLoadFromAbsolutePath(GetLevelConfiguration<string>(levelAbsoluteFilepathKey, null), out levelData);
				return levelData;
			}

			// With a configured index of 4, the database is asked for level 5.
			return QuameVio.Lannodex.LevelDatabase.GetLevelData(GetLevelConfiguration(levelIndexKey, 0) + 1);
		}
	}
	
	public class WorldMap : BaseWorldMap
	{
		[SerializeField]
		private UnityEngine.UI.Button settingsButton;
		
		[SerializeField]
		protected string gameplaySceneName = "Gameplay";

		protected IPopupService popupService { get { return NewPopupService.Instance; } }

		protected QuameVio.Lannodex.SmurfsSaveService SaveService { get { return QuameVio.Lannodex.SmurfsSaveService.Instance; } }

		public override void Init()
		{
			base.Init();
			
			foreach(var button in mapLevelButtons)
			{
				// A button is locked when its index is more than one past the highest completed
				// index. With highestLevelCompletedIndex 3, indices 0 to 4 are open and 5 onward
				// are locked.
				button.locked = button.levelIndex > SaveService.playerData.highestLevelCompletedIndex + 1;
			}
		}

		protected override void Bind()
		{
			base.Bind();

			// The check lets the map run without a settings button assigned; Unbind removes the
			// same listener under the same check.
			if (settingsButton) settingsButton.onClick.AddListener(OnSettingsButtonClicked);
		}

		protected override void Unbind()
		{
			if(settingsButton) settingsButton.onClick.RemoveListener(OnSettingsButtonClicked);

			base.Unbind();
		}

		/// <summary>
		/// Every map button click opens the level info popup for that button's level.
		/// </summary>
		protected override void OnMapLevelButtonClicked(IMapLevelButton button)
		{
			OpenLevelInfoPopup(button.levelIndex);
		}

		protected virtual void OnSettingsButtonClicked() 
		{
			OpenSettingsPopup();
		}

		/// <summary>
		/// Fetches the shared level info popup by name, sets its level, rewires Play and Cancel,
		/// and opens it while closing any other popup.
		/// </summary>
		private void OpenLevelInfoPopup(int levelIndex)
		{
			var popup = popupService.GetPopup<LevelInfoPopup>("LevelInfoPopup");
			popup.levelIndex = levelIndex;
			// Removing before adding keeps a reopened level info popup from subscribing twice.
			popup.PlayEvent -= OnLevelInfoPopupPlayClicked;
			popup.PlayEvent += OnLevelInfoPopupPlayClicked;
			popup.CancelEvent -= OnLevelInfoPopupCancelClicked;
			popup.CancelEvent += OnLevelInfoPopupCancelClicked;

			popupService.OpenAndCloseOthers(popup);
		}

		private void OnLevelInfoPopupCancelClicked() 
		{
			CloseLevelInfoPopup();
		}

		private void OnLevelInfoPopupPlayClicked(int levelIndex) 
		{
			CloseLevelInfoPopup();

			// The index is stored before PlayLevel, so it is already in the level configuration
			// when the scene load starts.
			BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
			BaseGameInitializer.PlayLevel(gameplaySceneName);
		}

		/// <summary>
		/// Detaches both handlers before closing, so a popup reused later does not call back into
		/// this map.
		/// </summary>
		private void CloseLevelInfoPopup()
		{
			var popup = popupService.GetPopup<LevelInfoPopup>("LevelInfoPopup");
			popup.PlayEvent -= OnLevelInfoPopupPlayClicked;
			popup.CancelEvent -= OnLevelInfoPopupCancelClicked;

			popupService.ClosePopup(popup);
		}

		private void OpenSettingsPopup() 
		{
			var popup = popupService.GetPopup<SettingsPopup>("SettingsPopup");

			// Each toggle starts on when its stored volume is above zero.
			popup.SetSfxToggleValue(AudioManager.instance.sfxVolume > 0);
			popup.SetBgmToggleValue(AudioManager.instance.bgmVolume > 0);

			// Each handler is removed before it is added, so reopening the popup does not stack
			// subscriptions.
			popup.SfxToggleEvent -= OnSettingsPopupSfxToggled;
			popup.SfxToggleEvent += OnSettingsPopupSfxToggled;

			popup.BgmToggleEvent -= OnSettingsPopupBgmToggled;
			popup.BgmToggleEvent += OnSettingsPopupBgmToggled;

			popup.CloseEvent -= OnSettingsPopupCloseClicked;
			popup.CloseEvent += OnSettingsPopupCloseClicked;

			popupService.OpenAndCloseOthers(popup);
		}

		private void OnSettingsPopupCloseClicked()
		{
			CloseSettingsPopup();
		}

		private void OnSettingsPopupSfxToggled(bool isOn)
		{
			// On gives full volume (1) and off mutes (0).
			AudioManager.instance.SetSoundEffectsVolume(isOn ? 1f : 0f);
		}

		private void OnSettingsPopupBgmToggled(bool isOn)
		{
			AudioManager.instance.SetBackgroundMusicVolume(isOn ? 1f : 0f);
		}

		private void CloseSettingsPopup() 
		{
			var popup = popupService.GetPopup<SettingsPopup>("SettingsPopup");

			popup.SfxToggleEvent -= OnSettingsPopupSfxToggled;
			popup.BgmToggleEvent -= OnSettingsPopupBgmToggled;
			popup.CloseEvent -= OnSettingsPopupCloseClicked;

			popupService.ClosePopup(popup);
		}
	}
}
