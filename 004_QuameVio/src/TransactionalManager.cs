/*
 * Sends social push notifications to Facebook friends who also play. SendNotifications first makes
 * sure the local player's first name is known, fetching it once asynchronously and calling itself
 * again when it arrives. It then checks the friend list, the per-type rules in GameConstants and
 * the inputs each type needs. After that it loads each friend's player record;
 * HandleFriendDataLoaded drops unusable records, and SendNotificationToPlayer filters by type and
 * creates one persistent TransactionalNotification per new target ID. The type, the ID list and
 * the name are shared through fields, and each load callback restores them before use.
 */
using Facebook.Unity;
using Sony;
using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;

public class TransactionalManager : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this, so it holds the last instance that woke.
    /// </summary>
    public static TransactionalManager instance;
    /// <summary>
    /// This is set only inside the name callback, so after one completed lookup an empty name logs
    /// an error instead of fetching again.
    /// </summary>
    bool hasTriedFetchingName = false;
    string localPlayerFirstName = null;
    string localizedSmurfName = null;

    SmurfsSaveService saveService
    {
        get
        {
            return SmurfsSaveService.Instance;
        }
    }

    SmurfsDynamoDB dynamoDB
    {
        get
        {
            return SmurfsDynamoDB.Instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public enum NotificationType
    {
        PassedFriend,
        NewFriendPlaying,
        HeartSent,
        HeartRequested,
        SmurfUnlocked,
    }

    /// <summary>
    /// Nothing shown ever changes this, so every send needs a first name.
    /// </summary>
    bool isLocalNameRequired = true;
    NotificationType currentType;
    List<string> idsToPush;

    /// <summary>
    /// The idsToPush and localizedSmurfName parameters shadow the fields of the same names. The
    /// fields are written only after all checks pass, and SendNotificationToPlayer reads the stored
    /// copies.
    /// </summary>
    public void SendNotifications(NotificationType type, List<string> idsToPush = null, string localizedSmurfName = null)
    {
        if (string.IsNullOrEmpty(localPlayerFirstName) && isLocalNameRequired)
        {
            if (!string.IsNullOrEmpty(FbService.instance.FirstName))
            {
                localPlayerFirstName = FbService.instance.FirstName;
            }
            else
            {
                if (!hasTriedFetchingName)
                {
                    System.Action<string, string> handleFirstNameCallback = delegate (string first, string last)
                    {
                        hasTriedFetchingName = true;
                        localPlayerFirstName = first;
                        // This calls SendNotifications again with the original arguments. If first
                        // is empty, the new pass reaches the error branch, because
                        // hasTriedFetchingName is now true.
                        SendNotifications(type, idsToPush, localizedSmurfName);
                    };
                    // When the player is not logged in, no fetch starts and the call just returns.
                    // hasTriedFetchingName stays false, so a later call can try again.
                    if (FbService.instance.IsLoggedIn)
                    {
                       FbService.instance.GetFirstLastName(FbService.instance.UserID, handleFirstNameCallback);
                    }
                }
                else
                {
                    GarriVan.Error(this, "Could not retrieve local player's first name. Aborting transactional push.");
                }
                return;
            }
        }

        // Nothing is sent until the friend list has been fetched and holds at least one friend.
        if (FbService.instance.Friends.Count == 0 || !FbService.instance.DidGetFriendsRun)
        {
            return;
        }

        if (!IsNotificationAllowed(type))
        {
            return;
        }

        // Once an earlier send has set this PlayerPrefs key, later NewFriendPlaying calls stop
        // here. All friends loaded within the same call can still receive one.
        if (type == NotificationType.NewFriendPlaying && PlayerPrefs.HasKey("Sony_HasSentNewFriendPush"))
        {
            GarriVan.Log(this, "Already sent NewFriendPlaying notification. Aborting transactional push.");
            return;
        }

        if (type == NotificationType.SmurfUnlocked)
        {
            if (string.IsNullOrEmpty(localizedSmurfName))
            {
                GarriVan.Warning(this, "Invalid Smurfs name. Aborting transactional push.");
                return;
            }
        }

        // Other types may have no IDs because they target every loaded friend. Heart types use the
        // list to choose recipients, so they need it.
        if (idsToPush == null || idsToPush.Count == 0)
        {
            if (type == NotificationType.HeartSent || type == NotificationType.HeartRequested)
            {
                GarriVan.Warning(this, "No IDs supplied for heart notification. Aborting transactional push.");
                return;
            }
        }

        // Stored in fields because the loads finish later; each callback restores the values of
        // its own call before handling the result.
        currentType = type;
        this.idsToPush = idsToPush;
        this.localizedSmurfName = localizedSmurfName;

        // One load starts per friend ID. The results can arrive in any order, and each one is
        // handled on its own with its call's restored values.
        foreach (string friendId in FbService.instance.Friends.Keys)
        {
            SmurfsDynamoDB.Instance.LoadPlayerById(delegate (bool success, bool notFound, bool isCorrupt, SmurfsPlayerData friendData)
            {
                currentType = type;
                this.idsToPush = idsToPush;
                this.localizedSmurfName = localizedSmurfName;
                HandleFriendDataLoaded(success, notFound, isCorrupt, friendData);
            }, friendId, true);
        }
    }

    /// <summary>
    /// Any type missing from the switch is treated as disallowed.
    /// </summary>
    bool IsNotificationAllowed(NotificationType type)
    {
        switch (type)
        {
            case NotificationType.HeartRequested: return GameConstants.NotificationRules.allowHeartsRequested;
            case NotificationType.HeartSent: return GameConstants.NotificationRules.allowSendHearts;
            case NotificationType.NewFriendPlaying: return GameConstants.NotificationRules.allowNewFriendPlaying;
            case NotificationType.PassedFriend: return GameConstants.NotificationRules.allowPassedFriend;
            case NotificationType.SmurfUnlocked: return GameConstants.NotificationRules.allowUnlockedSmurf;
            default: return false;
        }
    }

    /// <summary>
    /// Failed, missing, corrupt or ID-less records are dropped silently, as is the local player's
    /// own record and any record without device IDs.
    /// </summary>
    private void HandleFriendDataLoaded(bool success, bool notFound, bool isCorrupt, SmurfsPlayerData friendData)
    {
        if (!success)
            return;
        
        if (notFound)
            return;
        
        if (isCorrupt)
            return;

        if (friendData == null)
            return;

        if (string.IsNullOrEmpty(friendData.playerId))
            return;

        if (friendData.playerId == SmurfsSaveService.Instance.playerData.playerId)
            return;

        if (friendData.swrveIds == null)
            return;
        SendNotificationToPlayer(friendData);
    }

    void SendNotificationToPlayer(SmurfsPlayerData friendData)
    {
        if (friendData == null || saveService == null || saveService.playerData == null || string.IsNullOrEmpty(friendData.playerId) || string.IsNullOrEmpty(saveService.playerData.playerId))
        {
            GarriVan.Warning(this, "Null object(s). Aborting transactional push.");
            
            return;
        }
        if (friendData.playerId == saveService.playerData.playerId)
            return;
        if (friendData.swrveIds == null)
            return;
        
        // PassedFriend goes only to a friend whose highest completed level index is exactly one
        // below the local player's. For example, a local index of 12 targets a friend at 11.
        if (currentType == NotificationType.PassedFriend)
            if (friendData.highestLevelCompletedIndex != saveService.playerData.highestLevelCompletedIndex - 1)
                return;
        if (currentType == NotificationType.HeartSent || currentType == NotificationType.HeartRequested)
        {
            // Heart notifications go only to friends whose Facebook ID is in the supplied list.
            if (!idsToPush.Contains(friendData.facebookId))
            {
                return;
            }
        }

        if (currentType == NotificationType.NewFriendPlaying)
        {
            // The flag is written before any push is created, so it is set even if the friend's ID
            // list yields no notifier.
            PlayerPrefs.SetInt("Sony_HasSentNewFriendPush", 1);
            PlayerPrefs.Save();
        }

        // The set starts with this device's own ID under the "android:" prefix, so a matching
        // friend ID is skipped. It also skips repeated IDs within the friend's list.
        HashSet<string> idsAlreadyExisting = new HashSet<string>();

        if (!string.IsNullOrEmpty(SwrveComponent.Instance.SDK.UserId))
        {
            string swrveId = string.Empty;
            swrveId = "android:" + SwrveComponent.Instance.SDK.UserId;
        
            idsAlreadyExisting.Add(swrveId);
        }

        for (int i = 0; i < friendData.swrveIds.Count; i++)
        {
            if (string.IsNullOrEmpty(friendData.swrveIds[i]))
            {
                GarriVan.Error(this, "missing swrveId");
                continue;
            }
            if (idsAlreadyExisting.Contains(friendData.swrveIds[i]))
            {
                continue;
            }
            idsAlreadyExisting.Add(friendData.swrveIds[i]);
            // Each target ID gets its own notifier GameObject that survives scene loads; this
            // method never destroys it.
            GameObject notifierObj = new GameObject();
            GameObject.DontDestroyOnLoad(notifierObj);
            TransactionalNotification notifier = notifierObj.AddComponent<TransactionalNotification>();

            string specificPlayerLanguage = null;

            // A null language is passed when the friend has none stored.
            if (!string.IsNullOrEmpty(friendData.playerLanguage))
                specificPlayerLanguage = friendData.playerLanguage;

            switch (currentType)
            {
                case NotificationType.PassedFriend:
                    // The level number sent is one above the local index, so a local index of 12
                    // sends 13.
                    notifier.SendPassedFriend(friendData.swrveIds[i], specificPlayerLanguage, localPlayerFirstName, saveService.playerData.highestLevelCompletedIndex + 1);
                    break;
                case NotificationType.NewFriendPlaying:
                    notifier.SendNewFriendPlaying(friendData.swrveIds[i], specificPlayerLanguage, localPlayerFirstName);
                    break;
                case NotificationType.HeartSent:
                    notifier.SendSentHeart(friendData.swrveIds[i], specificPlayerLanguage, localPlayerFirstName);
                    break;
                case NotificationType.HeartRequested:
                    notifier.SendRequestedHeart(friendData.swrveIds[i], specificPlayerLanguage, localPlayerFirstName);
                    break;
                case NotificationType.SmurfUnlocked:
                    notifier.SendNewSmurf(friendData.swrveIds[i], specificPlayerLanguage, localPlayerFirstName, localizedSmurfName);
                    break;
                default:
                    GarriVan.Error(this, "Unaccounted for notification type: " + currentType + ". Aborting push.");
                    break;
            }
        }
    }
}
