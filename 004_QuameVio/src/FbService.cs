using System;
using System.Collections.Generic;
using Facebook.Unity;
using QuameVio.Frameworks;
using UnityEngine;

/// <summary>
/// The game's Facebook service: the base service plus the player's first and last name, logout
/// news, and hearts sent to and asked of friends as app requests ("SentLife", "RequestLife"), at most
/// one heart a day to each friend.
/// </summary>
public class FbService : BaseFacebookService
{
	private const string LastHeartSentKeyPrefix = "FbService.lastHeartSent.";
	private static readonly TimeSpan HeartInterval = TimeSpan.FromDays(1);

	private static FbService s_instance;

	public static FbService instance
	{
		get { return s_instance ?? (s_instance = new FbService()); }
	}

	/// <summary>
	/// Set from the remote settings: whether iOS logs in through the native Facebook app.
	/// </summary>
	public static bool IosNativeLoginOverride;

	public event Action LogoutEvent;
	public event Action<string> SendHeartsFailedEvent;

	public string FirstName { get; private set; }

	public string LastName { get; private set; }

	public override void LogOut()
	{
		base.LogOut();
		FirstName = null;
		LastName = null;
		LogoutEvent?.Invoke();
	}

	/// <summary>
	/// The callback gets nulls when the names could not be read.
	/// </summary>
	public void GetFirstLastName(string userId, Action<string, string> callback)
	{
		CallAPI("/" + userId + "?fields=first_name,last_name", HttpMethod.GET, result => callback(GetString(result, "first_name"), GetString(result, "last_name")));
	}

	public bool CanSendLifeToFriend(string friendId)
	{
		long lastSentTicks;
		return !long.TryParse(PlayerPrefs.GetString(LastHeartSentKeyPrefix + friendId, string.Empty), out lastSentTicks)
			|| DateTime.UtcNow - new DateTime(lastSentTicks, DateTimeKind.Utc) >= HeartInterval;
	}

	/// <summary>
	/// Sends a heart to each listed friend who may get one now.
	/// </summary>
	public void SendHeartsToListOfFriends(List<string> friendIds, FacebookDelegate<IAppRequestResult> callback)
	{
		var recipients = friendIds.FindAll(CanSendLifeToFriend);
		recipients.ForEach(id => PlayerPrefs.SetString(LastHeartSentKeyPrefix + id, DateTime.UtcNow.Ticks.ToString()));
		SendItemToFriends("Here is a heart for you!", "life", recipients.ToArray(), "SentLife", "Send a heart", result =>
		{
			if (!string.IsNullOrEmpty(result.Error))
				SendHeartsFailedEvent?.Invoke(result.Error);
			callback?.Invoke(result);
		});
	}

	public void SendHeartsToAllFriends(FacebookDelegate<IAppRequestResult> callback)
	{
		SendHeartsToListOfFriends(new List<string>(Friends.Keys), callback);
	}

	public void AskFriendsForHearts()
	{
		AskAllFriendsWhoPlayAppFor("Could you send me a heart?", "life", "Ask for hearts", "RequestLife", null);
	}

	protected override void OnLoggedIn()
	{
		GetFirstLastName(UserID, (firstName, lastName) =>
		{
			FirstName = firstName;
			LastName = lastName;
		});
		base.OnLoggedIn();
	}
}
