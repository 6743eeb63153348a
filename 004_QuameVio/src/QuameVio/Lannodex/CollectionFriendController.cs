/*
 * Shows a friend's collection screen. On Start it reads the stored leaderboard entry from prefs,
 * fills in the name, rank, level and profile picture, and asks the SmurfsDynamoDB singleton for
 * that player's saved data. When the load succeeds, HandleLoadPlayerCallback passes the saved NPC
 * placemat layout to the presenter. If no layout was saved, it builds one from the player's
 * unlocked NPC ids and the ids earned through completed levels. A coroutine then reorders and
 * repositions the NPCs after a short delay, and the back button returns to the Collection scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.ObjectModel;

namespace QuameVio.Lannodex
{
    public class CollectionFriendController: MonoBehaviour
    {
        [SerializeField]
        private Button m_backButton;

		[SerializeField]
		private SmurfDatabase smurfDatabase;

		[SerializeField]
		private Text m_userName;

		[SerializeField]
        private Text m_userRank;

        [SerializeField]
        private Image m_userFBSprite;

        [SerializeField]
        private Text m_userLevel;

        [SerializeField]
        private PlacematPresenter m_placementPresenter;

        /// <summary>
        /// Filled from prefs in Start; its FacebookId keys both the picture request and the player
        /// load.
        /// </summary>
        private LeaderboardUserInfoData m_playerData;

		/// <summary>
		/// Reads the shared instance on every access instead of caching it.
		/// </summary>
		private SmurfsDynamoDB m_dynamoDB
		{
			get 
			{ 
				return SmurfsDynamoDB.Instance; 
			}
		}
        
        void Start()
        {
            m_backButton.onClick.AddListener( HandleBackButton );
            // Must run before the lines below, since they all read from it.
            m_playerData = LeaderboardUserInfoData.LoadDataFromPref();

            // The picture arrives later in HandlePictureCallback, while the text fields below are
            // filled right away.
            FbService.instance.GetProfilePicture(m_playerData.FacebookId, HandlePictureCallback);
            m_userName.text = m_playerData.FbUserName;
            m_userRank.text = m_playerData.Rank.ToString();
            m_userLevel.text = m_playerData.Level.ToString();
			// The friend's NPCs are for viewing only, so the presenter is told not to let them be
			// interacted with.
			m_placementPresenter.AreNPCsInteractable = false;

			// HandleLoadPlayerCallback receives the result, and the placemat stays as it is until
			// that call reports success.
			m_dynamoDB.LoadPlayerById( HandleLoadPlayerCallback, m_playerData.FacebookId, true, true);

        }

		void OnDestroy()
        {
            // Balances the AddListener in Start so the destroyed object is no longer a click
            // target.
            m_backButton.onClick.RemoveListener(HandleBackButton);
        }

        void HandlePictureCallback(string s, Texture2D image)
        {
            // A null texture leaves the existing sprite in place.
            if (image != null)
            {
                // Wraps the whole texture, with the pivot at its center.
                m_userFBSprite.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
        }

        private void HandleBackButton()
        {
            // Stores the leaderboard prefs before leaving, then loads the Collection scene through
            // the loading screen and starts timing that load.
            LeaderboardUserInfoData.SavePrefForSceneChange();
            QuameVio.BubbleShooter.LoadingScreen.LoadLevel("Collection");
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.FRIEND_COLLECTION);
        }

        /// <summary>
        /// Only success is acted on; a failed load leaves the placemat untouched and logs nothing.
        /// The second and third flags are not read.
        /// </summary>
        private void HandleLoadPlayerCallback( bool success, bool value2, bool value3, SmurfsPlayerData data )
		{
			if( success )
			{
				try
				{
					bool spreadNpcs = false;
					PlacematModel placematPositions;
					// A null record and a record without saved positions both fall back to
					// generated positions; spreadNpcs records this so Reorder also calls Touch
					// afterwards.
					if( data == null || data.placematPositions.npcs == null )
					{
						LogIt.Log( this, "Missing npc data. Probably an old player. Going to generate npc positions." );
						placematPositions = new PlacematModel();
						placematPositions.npcs = GeneratePlacematPositions( data );
						spreadNpcs = true;
					}
					else
					{
						placematPositions = data.placematPositions;
					}
					
					int totalNpcs = placematPositions.npcs.Length;
					LogIt.Log( this, "Received player data with "+totalNpcs+" npcs." );

					m_placementPresenter.SetTempPlacematModel( placematPositions );

					// The reordering runs in a coroutine so it can wait before touching the
					// presenter; see Reorder.
					StartCoroutine( Reorder( spreadNpcs ) );
				}
				catch( Exception e )
				{
					// Any exception while building or applying the layout is logged and swallowed,
					// leaving the screen as it was.
					LogIt.Error( this, "HandleLoadPlayerCallback received "+e+": "+e.Message );
				}
			}
		}

		/// <summary>
		/// Returns an empty array for null data or on any exception, the saved array if it is
		/// non-empty, and otherwise one entry per unlocked id with only npcId set.
		/// </summary>
		private NpcPlacematData[] GeneratePlacematPositions( SmurfsPlayerData data )
		{
			NpcPlacematData[] placematPositions; 
			try
			{
				if( data == null )
				{
					LogIt.Error( this, "GetPlacematNpcPositions received null data." );
					placematPositions = new NpcPlacematData[0];
					return placematPositions;
				}
							
				if( data.placematPositions.npcs != null && data.placematPositions.npcs.Length > 0 ) // Use existing positions
				{
					LogIt.Error( this, "Did not generate positions because positions already existed." );
					placematPositions = data.placematPositions.npcs;
				}
				else
				{
					HashSet<string> unlockedNpcIds = GetUnlockedNpcIds( data );

					placematPositions = new NpcPlacematData[ unlockedNpcIds.Count ];

					int count = 0;
					foreach( string npcId in unlockedNpcIds )
					{
						// Entries follow the set's enumeration order, which is not sorted; with 3
						// ids the array has length 3 and count ends at 3.
						placematPositions[ count++ ].npcId = npcId;
					}
				}
			}
			catch( Exception e )
			{
				LogIt.Error( this, "GetPlacematNpcPositions received "+e+": "+e.Message );
				placematPositions = new NpcPlacematData[0];
			}

			return placematPositions;
		}

		/// <summary>
		/// Builds the union of the record's unlockedNPCs and the ids the database reports for the
		/// completed levels, and returns an empty set on null data or on any exception.
		/// </summary>
		private HashSet<string> GetUnlockedNpcIds( SmurfsPlayerData data )
		{
			HashSet<string> unlockedNpcIds;

			try
			{
				if( data == null )
				{
					LogIt.Error( this, "Cannot get default placemat npc positions of a null data" );
					unlockedNpcIds = new HashSet<String>();
					return unlockedNpcIds;
				}
				if( data.unlockedNPCs == null )
				{
					unlockedNpcIds = new HashSet<string>();
				}
				else
				{
					unlockedNpcIds = new HashSet<string>( data.unlockedNPCs );
				}

				// highestLevelCompletedIndex is zero-based, so an index of 4 means 5 levels
				// completed.
				int levelsCompleted = data.highestLevelCompletedIndex + 1;
				List<string> collectedNpcIdsViaLevelCompletion = smurfDatabase.GetCollectedNpcIds( levelsCompleted );
				if( collectedNpcIdsViaLevelCompletion == null )
				{
					LogIt.Error( this, "null collectedNpcIdsViaLevelCompletion" );
				}
				else
				{
					for( int i = 0; i < collectedNpcIdsViaLevelCompletion.Count; i++ )
					{
						var npcId = collectedNpcIdsViaLevelCompletion[i];

						// Null or empty ids from the database are skipped, not added.
						if (string.IsNullOrEmpty(npcId))
						{
							LogIt.Error(this, "Received null npcId");
							continue;
						}

						// Add returns false when the id was already in unlockedNPCs or appeared
						// earlier in the list; the set keeps one copy and the duplicate is only
						// logged.
						bool added = unlockedNpcIds.Add( npcId );
						if( !added )
						{
							LogIt.Error( this, "Double adding npcId "+npcId );
						}
					}
				}
			}
			catch( Exception e )
			{
				LogIt.Error( this, "GetUnlockedNpcIds received "+e+": "+e.Message );
				unlockedNpcIds = new HashSet<String>();
			}
			return unlockedNpcIds;
		}

		private IEnumerator Reorder( bool spreadNpcs )
		{
			// A missing presenter ends the coroutine with an error before any wait starts.
			if( m_placementPresenter == null )
			{
				LogIt.Error( this, "null m_placematPresenter" );
				yield break;
			}

			// WaitForSeconds counts scaled time, so a time scale of 0 holds this step.
			yield return new WaitForSeconds( 0.3f );

			m_placementPresenter.ReorderTransforms();
			m_placementPresenter.RepositionNpcs();

			// Only generated layouts get the extra Touch call after repositioning.
			if( spreadNpcs )
			{
				m_placementPresenter.Touch();
			}
		}
    }
}
