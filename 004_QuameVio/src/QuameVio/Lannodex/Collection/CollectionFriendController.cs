/*
 * Displays a friend's collection screen in read-only fashion. Start reads the friend's leaderboard
 * entry from prefs, fills name, rank and level, requests the profile picture, and asks
 * SmurfsDynamoDB for that player's saved data. The load callback picks a background from the
 * friend's current collection location and falls back to the village location when it is unknown.
 * It then makes sure NPC placement data exists, generating entries from unlocked NPC ids when none
 * are stored, and hands a CachedPlacematModel to the placemat view model. The back button returns
 * to the Collection scene.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex.Collection
{
    public class CollectionFriendController : BaseCollectionController
    {
        [SerializeField] private Button m_backButton;
        [SerializeField] private SmurfDatabase smurfDatabase;
        [SerializeField] private Text m_userName;
        [SerializeField] private Text m_userRank;
        [SerializeField] private Image m_userFBSprite;
        [SerializeField] private Text m_userLevel;
        [FormerlySerializedAs("m_placementPresenter")]
        [SerializeField] private PlacematViewModel m_placematViewModel;
        [SerializeField] private RawImage m_backgroundRawImage;
        [SerializeField] private GameObject m_loadingIndicator;

        private LeaderboardUserInfoData m_playerData;
        
        /// <summary>
        /// Resolves the singleton on every access rather than caching it.
        /// </summary>
        private SmurfsDynamoDB m_dynamoDB => SmurfsDynamoDB.Instance;

        void Start()
        {
            m_backButton.onClick.AddListener(HandleBackButton);

            // The friend to show is passed through prefs, so that data has to be saved before this
            // scene loads.
            m_playerData = LeaderboardUserInfoData.LoadDataFromPref();
            
            FbService.instance.GetProfilePicture(m_playerData.FacebookId,HandlePictureCallback);
            m_userName.text = m_playerData.FbUserName;
            m_userRank.text = m_playerData.Rank.ToString();
            m_userLevel.text = m_playerData.Level.ToString();
			
            LogIt.Warn(this,"Need to make sure we can't move friend's smurfs and decorations around!");

            StartCoroutine(CacheSkeletonDataRoutine());

            // The friend's FacebookId serves as the player id for the lookup.
            m_dynamoDB.LoadPlayerById(HandleLoadPlayerCallback,m_playerData.FacebookId,true);
        }

        private void OnDestroy()
        {
	        m_backButton.onClick.RemoveListener( HandleBackButton );
        }

        void HandlePictureCallback(string s, Texture2D image)
        {
            if (image != null)
            {
                // Builds a sprite covering the whole texture with a centred pivot.
                m_userFBSprite.sprite = Sprite.Create(image,new Rect(0,0,image.width,image.height),new Vector2(0.5f,0.5f));
            }
        }
		
        void HandleBackButton()
        {
            // Prefs are saved before the scene change so leaderboard state survives the reload of
            // Collection.
            LeaderboardUserInfoData.SavePrefForSceneChange();
            LoadingScreen.LoadLevel( "Collection" );
            Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.FRIEND_COLLECTION);
            
        }
		
        private void HandleLoadPlayerCallback(bool success, bool value2, bool value3, SmurfsPlayerData data)
        {
            // The indicator is hidden on every callback, including failures, so a failed load
            // leaves an empty screen rather than a spinner.
            m_loadingIndicator.SetActive(false);
			
            if (!success|| data == null)
            {
                LogIt.Error(this,"HandleLoadPlayerCallback did not succeed or has a null data");
                return;
            }
			
            CollectionLocationData? friendsCollectionLocationData = CollectionLocationDatabase.Instance.GetLocationData(data.CurrentCollectionLocationId);
            if (!friendsCollectionLocationData.HasValue)
            {
                // The fallback id is written back into data, so the background and the model built
                // below agree on the location.
                data.CurrentCollectionLocationId =
                    "villageLocation"; // Set to village if failing to retrieve current collection location
                friendsCollectionLocationData =
                    CollectionLocationDatabase.Instance.GetLocationData("villageLocation");
            }

            // Checked again because the village lookup can also return no value; in that case the
            // current background is left unchanged.
            if (friendsCollectionLocationData.HasValue)
            {
                // Textures are loaded from a Resources folder named CollectionBackgrounds, using
                // the location's file name without an extension.
                var textureFilename = "CollectionBackgrounds/" + friendsCollectionLocationData.Value.TextureFilename;
                var currentBackgroundTexture =
                    Resources.Load<Texture2D>(textureFilename);
                if (currentBackgroundTexture == null)
                {
                    LogIt.Error(this,"null CurrentBackgroundTexture");
                }
                else
                {
                    m_backgroundRawImage.texture = currentBackgroundTexture;
                }
            }

            PlacematPlayerData newData;
            // A null or empty NPC array both count as missing and trigger generation.
            var hasUndefinedNpcData = (data.placematPositions.npcs == null) || (data.placematPositions.npcs.Length <= 0);
            if (hasUndefinedNpcData)
            {
                LogIt.Warn( this, "Missing npc data. Probably an old player. Going to generate npc positions." );

                newData = new PlacematPlayerData()
                {
                    npcs = GeneratePlacematPositions( data )
                };
            }
            else
            {
                newData = data.placematPositions;
            }

            // Entries with a null or empty location are placed in the village, so every NPC passed
            // to the model has a location.
            for ( int i = 0; i < newData.npcs.Length; i++ )
            {
                if ( string.IsNullOrEmpty( newData.npcs[i].location ) )
                {
                    newData.npcs[i].location = "villageLocation";
                }
            }

            data.placematPositions = newData;
            IPlacematModel placemat = new CachedPlacematModel( data );
            m_placematViewModel.Model = placemat;
        }
		
        /// <summary>
        /// Its guards repeat the caller's checks, so it is safe to call on its own. It returns an
        /// empty array on null input or on any exception, so the caller then gets a placemat with
        /// no NPCs.
        /// </summary>
        private NpcPlacematData[] GeneratePlacematPositions( SmurfsPlayerData data )
        {
            try
            {
                if ( data == null )
                {
                    LogIt.Error( this, "GetPlacematNpcPositions received null data." );
                    return new NpcPlacematData[0];
                }

                if ( (data.placematPositions.npcs != null) && (data.placematPositions.npcs.Length > 0) )
                {
                    LogIt.Error( this, "Did not generate positions because positions already existed." );
                    return data.placematPositions.npcs;
                }

                var unlockedNpcIds = GetUnlockedNpcIds( data );
                var npcData = new NpcPlacematData[unlockedNpcIds.Count];
                int index = 0;
                // Creates one entry per unlocked id, in the set's enumeration order, assigning
                // only npcId.
                foreach ( string npcId in unlockedNpcIds )
                {
                    npcData[index++].npcId = npcId;
                }

                return npcData;
            }
            catch ( System.Exception e )
            {
                LogIt.Error( this, $"GetPlacematNpcPositions received {e}: {e.Message}" );
                return new NpcPlacematData[0];
            }
        }

        /// <summary>
        /// Delegates to smurfDatabase and turns null input or any exception into an empty set.
        /// </summary>
        private HashSet<string> GetUnlockedNpcIds( SmurfsPlayerData data )
        {
            try
            {
                if ( data == null )
                {
                    LogIt.Error( this, $"Cannot get default placemat npc positions of a null data" );
                    return new HashSet<string>();
                }
 
                // Add to Placemat screen any npcs that have been unlocked, directly or by completed levels
                HashSet<string> unlockedNpcs = smurfDatabase.GetUnlockedNpcIds( data );


                return unlockedNpcs;
            }
            catch ( System.Exception e )
            {
                LogIt.Error( this, $"GetUnlockedNpcIds received {e}: {e.Message}" );
                return new HashSet<string>();
            }
        }
    }
}
