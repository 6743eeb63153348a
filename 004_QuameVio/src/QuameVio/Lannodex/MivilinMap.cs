/*
 * World map that adds a coin counter HUD, a cinematic player and its own level info popup flow on
 * top of WorldMap. Init creates the counter HUD before the base initialization runs. A level
 * button click fetches that level's data from the database, fills the popup and wires Play and
 * Cancel. Play closes the popup, sets isInfinity and isMiniMapLevel to false, stores the level
 * index and loads the gameplay scene. GoToVillage loads the village scene through the loading
 * screen.
 */
using QuameVio.ExampleProject;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class MivilinMap : WorldMap
	{
		[SerializeField] 
		private CinematicDatabase cinematicDatabase;
		
		[SerializeField]
		private CoinCountHud m_smurfberryCounterPrefab;

		[SerializeField]
		private RectTransform m_topHudAnchor;

		[SerializeField]
		private MissionService m_missionService;
		
		[SerializeField]
		private SmurfDatabase m_smurfsDatabase;

		[SerializeField]
		private string villageSceneName = "Village";
		
		[SerializeField]
		private string cinemaPopupName = "CinematicPopup";

		[SerializeField]
		private string m_levelInfoPopupName = "LevelInfoPopup";

		public override void Init()
		{
			InstantiateSmurfberryHud();
			
			base.Init();
		}
		
		/// <summary>
		/// Sends clicks to this class's OpenLevelInfoPopup, which uses the popup named by
		/// m_levelInfoPopupName instead of WorldMap's private flow.
		/// </summary>
		protected override void OnMapLevelButtonClicked(BubbleShooter.IMapLevelButton button)
		{
			OpenLevelInfoPopup(button.levelIndex);
		}

		private void InstantiateSmurfberryHud()
		{
			CoinCountHud coinCountHud = GameObject.Instantiate(m_smurfberryCounterPrefab, m_topHudAnchor);
			// Resets scale and position so the HUD sits at the anchor's origin at unit scale.
			coinCountHud.transform.localScale = Vector3.one;
			coinCountHud.transform.localPosition = Vector3.zero;

			// FindObjectOfType returns null when no SmurfInventory is in the scene, and the HUD
			// then gets null.
			coinCountHud.inventory = FindObjectOfType<SmurfInventory>();
		}

		/// <summary>
		/// Each failure path logs and returns before subscribing. The done handler added here is
		/// removed again in OnCinemaDone before the popup closes.
		/// </summary>
		private void PlayCinematic(CinematicData cinemaData)
		{
			if (cinemaData == null)
			{
				Debug.LogError("Cannot PlayCinematic(null)");
				return;
			}
				
			if (popupService == null)
			{
				Debug.LogError("Missing popupService. PlayCinematic cannot start the CinematicPopup");
				return;
			}
			
			var cinePopup = popupService.GetPopup<CinematicPopup>(cinemaPopupName);

			if (cinePopup == null)
			{
				Debug.LogError("Missing cinePopup. PlayCinematic cannot start the CinematicPopup.");
				return;
			}

			cinePopup.DoneEvent += OnCinemaDone;
			cinePopup.RunCinematic(cinemaData);
			popupService.OpenAndCloseOthers(cinePopup);
		}

		private void OnCinemaDone()
		{
			var cinePopup = popupService.GetPopup<CinematicPopup>(cinemaPopupName);

			cinePopup.DoneEvent -= OnCinemaDone;

			popupService.ClosePopup(cinePopup);
		}

		public void OpenLevelInfoPopup(int levelIndex)
		{
			var popup = popupService.GetPopup<SmurfLevelInfoPopup>(m_levelInfoPopupName);

			if (popup == null)
			{
				Debug.LogError("MivilinMap received a null mivilinLevelInfoPopup from the popupService.");
				return;
			}

			// Temp Popup Data
			MissionInfo mission = m_missionService.GetCurrentMissionInfo();
			if (mission != null)
			{
				Debug.LogWarning("Level Info Working");

				// Map indices count from 0 and the database from 1, so map index 0 reads level 1.
				BubbleShooter.ILevelData levelData = LevelDatabase.GetLevelData(levelIndex + 1);
				ItemProgress[] progress = SmurfsLevelData.GetLevelCollectObjectives(levelData);
				popup.levelIndex = levelIndex;
				popup.UpdateLevelInfoPopupData(levelData, 0, false, false, levelData.targetWinRate);
			}
			else
			{
				Debug.LogWarning("Level Info NOT Working");
				BubbleShooter.ILevelData levelData = LevelDatabase.GetLevelData(levelIndex + 1);
				ItemProgress[] progress = SmurfsLevelData.GetLevelCollectObjectives(levelData);
				popup.levelIndex = levelIndex;
				popup.UpdateLevelInfoPopupData(levelData, 0, false, false, levelData.targetWinRate);
			}

			// Removing before adding keeps a reopened level info popup from subscribing twice;
			// CloseLevelInfoPopup is the cancel handler and removes both subscriptions.
			popup.PlayEvent -= OnLevelInfoPopupPlayClicked;
			popup.PlayEvent += OnLevelInfoPopupPlayClicked;
			popup.CancelEvent -= CloseLevelInfoPopup;
			popup.CancelEvent += CloseLevelInfoPopup;

			popupService.OpenAndCloseOthers(popup);
		}

		private void CloseLevelInfoPopup()
		{
			var popup = popupService.GetPopup<SmurfLevelInfoPopup>(m_levelInfoPopupName);

			if (popup == null)
			{
				Debug.LogError("MivilinMap received a null mivilinLevelInfoPopup from the popupService.");
				return;
			}

			popup.PlayEvent -= OnLevelInfoPopupPlayClicked;
			popup.CancelEvent -= CloseLevelInfoPopup;
			
			popupService.ClosePopup(popup);
		}

		/// <summary>
		/// Closing first removes both popup handlers before the scene change starts.
		/// </summary>
		private void OnLevelInfoPopupPlayClicked(int levelIndex)
		{
			CloseLevelInfoPopup();

			// Both flags are set to false explicitly, so a map level starts with them cleared
			// whatever an earlier configuration stored.
			BubbleShooter.BaseGameInitializer.SetLevelConfiguration("isInfinity", false);
			BubbleShooter.BaseGameInitializer.SetLevelConfiguration("isMiniMapLevel", false);
			
			BubbleShooter.BaseGameInitializer.SetLevelConfiguration("levelIndex", levelIndex);
			BubbleShooter.BaseGameInitializer.PlayLevel(gameplaySceneName);
		}
		
		public void GoToVillage()
		{
			BubbleShooter.LoadingScreen.LoadLevel(villageSceneName);
		}
	}
}	
