/*
 * Sets up the main collection scene and reacts to quest progress while it is open. Awake disables
 * the PlayMaker FSM so it does not run until Start has started music loading, installed the
 * booster inventory callback, sent the IAM request, checked the play button and logged analytics.
 * The final step of Start enables it. Quest progress events are subscribed only while this
 * component is enabled and open a tooltip when progress rises. InitializeChallengesMode, called
 * from outside, raises a one-time all-levels-completed flag in the FSM once the player reaches the
 * last level.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Collection;
using QuameVio.ToolTips;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class CollectionController : BaseCollectionController
	{
		public const int MAXSMURFSONLOCATION = 32;
		
		[SerializeField] private AudioClip m_defaultMusic = null;
		
		[SerializeField] private CollectionHudManager m_hud = null;
		
		[SerializeField] private PlayMakerFSM m_collectionFSM = null;

		[SerializeField] private ChallengeModeHUD m_challengeModeHUD = null;
		
		private SmurfsSaveService SaveService => SmurfsSaveService.Instance;

		public PlayMakerFSM CollectionFSM => m_collectionFSM;

		private void Awake()
		{
			// Keeps the FSM from acting before Start has prepared the scene; Start re-enables it
			// as its final setup step.
			CollectionFSM.enabled = false;
		}

		private void OnEnable()
		{
			// The event is static, so unsubscribing in OnDisable stops it from calling into a
			// disabled or destroyed controller.
			QuestManager.QuestProgressChangeEvent += QuestManagerOnQuestProgressChangeEvent;
		}

		private void OnDisable()
		{
			QuestManager.QuestProgressChangeEvent -= QuestManagerOnQuestProgressChangeEvent;
		}

		private void Start ()
		{
			m_challengeModeHUD.gameObject.SetActive(false);

			GameMusicAudioClips.GetMusicForCollectionScene( HandleMusicDownload );
		
			SaveService.playerData.boosterInventory.onInventoryUpdated = () => 
			{
				// Stamps the update time as whole seconds since the Unix epoch in UTC.
				SaveService.playerData.boosterInventoryUpdatedOn = (int)( System.DateTime.UtcNow - new System.DateTime(1970,1,1,0,0,0) ).TotalSeconds;
				Sony.Analytics.UpdateBoosterInventory();
			};
		
			// A failing request is only logged, so the remaining setup, including enabling the
			// FSM, still runs.
			try
			{
				Sony.IAM.Request( "iam.screen.collectionOpened" );
			}
			catch( System.Exception e )
			{
				LogIt.Error( this, $"Received {e}: {e.Message}" );
			}

			CheckPlayButtonStatus();
			Sony.Analytics.Funnel_event(FunnelEvents.COLLECTION_SCREEN_LOADED);

			CollectionFSM.enabled = true;
			
			LogCollectionSceneStats();
		}

		private void LogCollectionSceneStats()
		{
			// Sends one locationStats event per unlocked location, counting the NPCs placed there.
			// Example: two unlocked locations holding 3 and 0 NPCs send two events with amounts 3
			// and 0.
			var unlockedLocations = CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(SaveService.playerData);
			
			for (var locationIndex = 0; locationIndex < unlockedLocations.Count; locationIndex++)
			{
				var location = unlockedLocations[locationIndex];
				
				var amount = 0;
				var length = SaveService.playerData.placematPositions.npcs.Length;
				for (var i = 0; i < length; i++)
				{
					var npcData = SaveService.playerData.placematPositions.npcs[i];
					if(npcData.location == location)
						++amount;
				}
				
				var dictionary = new Dictionary<string, object>();
				dictionary.Add("amount", amount);
				dictionary.Add("itemName", location);
				Sony.Analytics.Custom_Event("locationStats",dictionary);
			}
		}
		
		private void Update()
		{
			if ( Input.GetKeyUp( KeyCode.R ) )
			{
				//Refresh the scene
				LoadingScreen.LoadLevel( "Collection" );
			}
		}

		public void InitializeChallengesMode()
		{
			if (SaveService == null)
			{
				LogIt.Error("CollectionController","Save Service is null when checking for challenges mode");
				return;
			}
			
			// The player counts as having finished every level when the highest completed index
			// plus one reaches MaxLevelNumber. With a maximum of 500, index 499 qualifies.
			if (SaveService.playerData.highestLevelCompletedIndex + 1 >= MaxPlayableLevel.MaxLevelNumber)
			{
				// The flag makes the popup show once. The else branch clears it, so it can show
				// again if the player later falls below the maximum.
				if ( !SaveService.playerData.allLevelsCompletedPopupShown )
				{
					SaveService.playerData.allLevelsCompletedPopupShown = true;
					// The popup is requested through an FSM bool rather than opened directly.
					CollectionFSM.FsmVariables.FindFsmBool( "ShowAllLevelsCompletedPopup" ).Value = true;
				}
			}
			else
			{
				SaveService.playerData.allLevelsCompletedPopupShown = false;
			}
			
			ChallengeManager.CheckWhichChallengeIsActive();
		}
		
		private void CheckPlayButtonStatus()
		{
			if (SaveService.playerData.highestLevelCompletedIndex + 1 >= MaxPlayableLevel.MaxLevelNumber)
			{
				m_hud.DisableMissionsPlayButton();
			}
		}
		
		private void HandleMusicDownload(AudioClip clip)
		{
			// Comparing a Unity object with false is true for null or destroyed clips, and in that
			// case the default music plays.
			AudioManager.instance.PlayBackgroundMusic( (clip == false) ? m_defaultMusic : clip );
		}

		private void QuestManagerOnQuestProgressChangeEvent(Quest questData, int oldProgress, int newProgress)
		{
			QuestProgressToolTip questToolTip;
			// Only increases open a tooltip; equal or lower progress is just logged.
			if (newProgress > oldProgress)
			{
				questToolTip = ToolTipService.instance.GetToolTip<QuestProgressToolTip>(nameof(QuestProgressToolTip));
				questToolTip.InitData(new QuestProgressToolTipData(oldProgress,newProgress,questData.questData.goalAmount,questData.questData.titleLocalizationId));
				ToolTipService.instance.Open( questToolTip );
			}
			else
			{
				LogIt.Log( this, $"Quest `{questData.questData.id}` is losing progress! (from:{oldProgress} to:{newProgress})" );
			}
		}
	}
}
