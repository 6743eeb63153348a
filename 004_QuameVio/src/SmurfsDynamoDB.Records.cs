using System;
using System.Text;
using QuameVio;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerGift
{
    public string description;
    public string code;
    public PlayerGiftType type;
    public int amount;
};

// The beginning of what we'll probably need for anyone, not just Top 100
public class LeaderboardData {
	public string playerId;
	public string facebookId;
	public int playerRank;
	public int playerScore;
	public int playerCrowns;

	/// <summary>
	/// The fields are concatenated with no separators between one value and the next label.
	/// </summary>
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder ();

		sb.Append("playerId:").Append(playerId);
		sb.Append("facebookId:").Append(facebookId);
		sb.Append("playerRank:").Append(playerRank);
		sb.Append("playerScore:").Append(playerScore);
		sb.Append("playerCrowns:").Append(playerCrowns);

		return sb.ToString( );
	}
}

public class LoadPlayerYieldable : CustomYieldInstruction {

	public bool isDone { get; private set; }
	public bool isSuccessful { get; private set; }
	public bool notFound { get; private set; }
	public bool isCorrupted { get; private set; }
	public SmurfsPlayerData playerData { get; private set; }

	/// <summary>
	/// The results are written before isDone, so a coroutine that resumes on isDone sees complete
	/// data. If the callback never fires, the wait never ends.
	/// </summary>
	public LoadPlayerYieldable( SmurfsDynamoDB smurfsDynamoDB, string idToLoad, bool isFacebookId )
	{
			smurfsDynamoDB.LoadPlayerById( ( bool isSuccessful2, bool notFound2, bool isCorrupted2, SmurfsPlayerData playerData2 ) => {
				isSuccessful = isSuccessful2;
				notFound = notFound2;
				isCorrupted = isCorrupted2;
				playerData = playerData2;
				isDone = true;
			}, idToLoad, isFacebookId );

			return;
	}

	public override bool keepWaiting
	{
		get
		{
			// keepWaiting needs to be false to exit the loop
			// The loop should exit when the action given to LoadPlayer completes
			return !isDone;
		}
	}

}

public class LoadPlayerDataByFacebookIdYieldable : CustomYieldInstruction {

	public bool isDone { get; private set; }
	public bool isSuccessful { get; private set; }
	public bool notFound { get; private set; }
	public SmurfsPlayerData[] playerDataList { get; private set; }

	public LoadPlayerDataByFacebookIdYieldable (SmurfsDynamoDB smurfsDynamoDB, string idToLoad)
	{
		// The results are written before isDone, so a coroutine that resumes on isDone sees
		// complete data. If the callback never fires, the wait never ends.
		smurfsDynamoDB.LoadPlayerByFacebookId((bool isSuccessful2, bool notFound2, SmurfsPlayerData[] playerDataList2) => {
			isSuccessful = isSuccessful2;
			notFound = notFound2;
			playerDataList = playerDataList2;
			isDone = true;
		}, idToLoad);
	}
		
	public override bool keepWaiting
	{
		get
		{
			// keepWaiting needs to be false to exit the loop
			// The loop should exit when the action given to LoadPlayer completes
			return !isDone;
		}
	}
}

public class SavePlayerYieldable : CustomYieldInstruction {

	public bool isDone { get; private set; }
	public bool isSuccessful { get; private set; }

	public SavePlayerYieldable( SmurfsDynamoDB smurfsDynamoDB, SmurfsPlayerData playerData )
	{
		// isDone is set only from the save callback, so a save that never calls back keeps the
		// coroutine waiting indefinitely.
		smurfsDynamoDB.SavePlayer( ( bool isSuccessful2 ) => {
			isSuccessful = isSuccessful2;
			isDone = true;
		}, playerData );
	}

	public override bool keepWaiting
	{
		get
		{
			// keepWaiting needs to be false to exit the loop
			// The loop should exit when the action given to SavePlayer completes
			return !isDone;
		}
	}
}
