/*
 * Collects per-level play statistics in public static fields and sends them as one levelComplete
 * analytics event. BeginTracking resets the counters and starts frame-rate sampling.
 * FinishTracking only runs after it; it records the outcome, sends the event and updates a stored
 * attempt counter. A scene instance also samples frame rate from Start and reports an open level
 * as CLOSED when the application quits.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;

public class UserLevelStats : MonoBehaviour
{
	/// <summary>
	/// Guards FinishTracking, so one BeginTracking yields at most one report.
	/// </summary>
	private static bool isTracking;
	private static bool isTrackingFPS;

	//Always-Level
	public static int bubblesRemoved;
	public static int bubblesRemaining;
	public static int bubblesUsed;
	public static int collectedItems;
	public static float currencySpentHard;
	public static int currencySpentSoft;
	public static int secondChancesPurchased;
	public static LevelOutcome levelOutcome;
	public static int retryAmount;
	public static bool wasOfferedFreeHeart;
	/// <summary>
	/// Latest sample in frames per second, sent under the key amount.
	/// </summary>
	public static float framerate;

		//Hefty
	public static bool isHeftyLevel;
	public static string heftyLevelDifficulty;
	public static int heftyLevelNumber;

	//Minimap
	public static bool isMinimapLevel;
	public static string minimapId;
	public static int minimapLevelNumber;

	//SmurfBerry
	public static int superFillAmount;
	public static int superUsedAmount;

	//Pre-Level
	public static bool boostersUsed_extraBubbles;
	public static bool boostersUsed_starShower;
	public static int boostersUsed_superfill;
	public static int boostersUsed_streakPlusThreeBubbles;
	public static int boostersUsed_streakSuperRate;

	//In-Level
	public static int boostersUsed_rainbowBubble;
	public static int boostersUsed_horizontalZap;
	public static int boostersUsed_verticalZap;
	public static int boostersUsed_colorClear;

	//Pre-Level
	public static bool boostersPurchased_extraBubbles;
	public static bool boostersPurchased_starShower;
	public static int boostersPurchased_superfill;
	
	//In-Level
	public static int boostersPurchased_superfill_ingame;
	public static int boostersPurchased_rainbowBubble;
	public static int boostersPurchased_horizontalZap;
	public static int boostersPurchased_verticalZap;
	public static int boostersPurchased_colorClear;
	public static int smurfberriesWon;

	//score details:
	public static float difficultyBonus;
	public static int totalScore;

	/// <summary>
	/// Does not reset isHeftyLevel, isMinimapLevel, difficultyBonus, totalScore or levelOutcome.
	/// Each call starts another sampling loop that never exits, and all loops write the same
	/// framerate field.
	/// </summary>
	public static void BeginTracking()
	{
		isTracking = true;
		isTrackingFPS = true;
		bubblesRemoved = 0;
		bubblesRemaining = 0;
		bubblesUsed = 0;
		collectedItems = 0;
		currencySpentHard = 0;
		currencySpentSoft = 0;
		secondChancesPurchased = 0;
		wasOfferedFreeHeart = false;
		framerate = 0;

		superFillAmount = 0;
		superUsedAmount = 0;
		boostersUsed_extraBubbles = false;
		boostersUsed_starShower = false;
		boostersUsed_superfill = 0;
		boostersUsed_rainbowBubble = 0;
		boostersUsed_horizontalZap = 0;
		boostersUsed_verticalZap = 0;
		boostersUsed_colorClear = 0;
		boostersPurchased_extraBubbles = false;
		boostersPurchased_starShower = false;
		boostersPurchased_superfill = 0;
		boostersPurchased_superfill_ingame = 0;
		boostersPurchased_rainbowBubble = 0;
		boostersPurchased_horizontalZap = 0;
		boostersPurchased_verticalZap = 0;
		boostersPurchased_colorClear = 0;
		boostersUsed_streakPlusThreeBubbles = 0;
		boostersUsed_streakSuperRate = 0;
		heftyLevelNumber = 0;
		heftyLevelDifficulty = "n/a";
		minimapLevelNumber = 0;
		minimapId = "n/a";
		smurfberriesWon = 0;

		CoroutineRunner.Instance.StartCoroutine(TrackFPS());
    }

	public static void StopFPS()
	{
		isTrackingFPS = false;
	}

	private void Start()
	{
		StartCoroutine(TrackFPS());
	}

	/// <summary>
	/// Every 0.25 s of scaled time, this divides frames rendered by real seconds elapsed. For
	/// example, 15 frames over 0.25 s gives 60. After StopFPS the loop keeps running but skips the
	/// update, and a timeScale of zero stalls the wait.
	/// </summary>
	public static IEnumerator TrackFPS()
	{
		while (true)
		{
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(0.25f);

			if (isTrackingFPS)
			{
				float timeSpan = Time.realtimeSinceStartup - lastTime;
				int frameCount = Time.frameCount - lastFrameCount;
				framerate = Mathf.RoundToInt(frameCount / timeSpan);
			}
		}
	}

	public static void FinishTracking(LevelOutcome outcome, bool retried = false)
	{
		if (!isTracking)
		{
			Debug.LogError("Attempting to finalize level tracking before it has begun.");
			return;
		}

		levelOutcome = outcome;
		isTracking = false;

		// The attempt count stored in PlayerPrefs, sent as retryAmount before this report's own
		// result is counted.
		int attemptsOnLevel = PlayerPrefs.GetInt("currentLevelAttempts", 0);

		// Submit event to analytics
		var analyticsMap = new Dictionary<string, object>()
		{
			{"bubblesRemaining" , bubblesRemaining },
			{"bubblesUsed" , bubblesUsed },
			{"currencySpentSoft" , currencySpentSoft },
			{"secondChancesPurchased" , secondChancesPurchased },
			{"levelOutcome" , levelOutcome},
			{"levelRetried" , retried},
			{"retryAmount", attemptsOnLevel},
			{"wasOfferedFreeHeart" , wasOfferedFreeHeart},

			{"isHeftyLevel" , isHeftyLevel },
			{"heftyLevelNumer" , heftyLevelNumber },
			{"heftyLevelDifficulty" , heftyLevelDifficulty},

			{"isMinimapLevel" , isMinimapLevel},
			{"minimapId" , minimapId},
			{"miniMapLevelNumber" , minimapLevelNumber},

			{"superFillAmount" , superFillAmount},
			{"superUsedAmount" , superUsedAmount},

			{"boostersUsed_rainbowBubble" , boostersUsed_rainbowBubble},
			{"boostersUsed_horizontalZap" , boostersUsed_horizontalZap},
			{"boostersUsed_verticalZap" , boostersUsed_verticalZap},
			{"boostersUsed_colorClear" , boostersUsed_colorClear},

			{"boostersUsed_extraBubbles" , boostersUsed_extraBubbles},
			{"boostersUsed_starShower" , boostersUsed_starShower},
			{"boostersUsed_streakPlusThreeBubbles" , boostersUsed_streakPlusThreeBubbles },
			{"boostersUsed_streakSuperRate" , boostersUsed_streakSuperRate },
			{"boostersPurchased_superfill" , boostersPurchased_superfill },
			{"boostersPurchased_superfill_ingame" , boostersPurchased_superfill_ingame },
			{"boostersPurchased_rainbowBubble" , boostersPurchased_rainbowBubble },
			{"boostersPurchased_horizontalZap" , boostersPurchased_horizontalZap },
			{"boostersPurchased_verticalZap" , boostersPurchased_verticalZap },
			{"boostersPurchased_colorClear" , boostersPurchased_colorClear },
			{"boostersPurchased_extraBubbles" , boostersPurchased_extraBubbles },
			{"boostersPurchased_starShower" , boostersPurchased_starShower },

			{"amount", framerate },

			{"levelDataGroup", GameConstants.GetString("LEVEL_DATA_GROUP")},

			//device information:
			{"deviceName", DeltaDNA.ClientInfo.DeviceName },

			//score details:
			{"smurfberriesWon", smurfberriesWon },
			{"userCoins", QuameVio.Lannodex.SmurfsSaveService.Instance.playerData.GetCoins() },
			{"totalBubbles", bubblesRemoved },
			{"itemsRescued", collectedItems },
			{"difficultyBonus", difficultyBonus },
			{"totalScore", totalScore },
		};

		// The sum of five counters only. For example, colorClear 2, rainbowBubble 1 and the rest 0
		// gives 3.
		analyticsMap.Add("boostersUsed", boostersUsed_streakSuperRate + boostersUsed_streakPlusThreeBubbles + boostersUsed_colorClear + boostersUsed_verticalZap + boostersUsed_rainbowBubble);

		// The event is named levelComplete for every outcome, including losses and CLOSED.
		Sony.Analytics.Custom_Event("levelComplete", analyticsMap);

		isHeftyLevel = false;
		isMinimapLevel = false;

		//Count up until they win a level.
		if (outcome != LevelOutcome.WON && !isHeftyLevel && !isMinimapLevel)
		{
			// Any outcome other than WON, including CLOSED at quit, adds one attempt.
			attemptsOnLevel++;
			PlayerPrefs.SetInt("currentLevelAttempts", attemptsOnLevel);
		}
		//If they win a level, they get a notification (for inviting friends) to see if they passed them.
		else
		{
			TransactionalManager.instance.SendNotifications(TransactionalManager.NotificationType.PassedFriend);
		}
	}

	/// <summary>
	/// Reports a level still in progress at quit as CLOSED.
	/// </summary>
	private void OnApplicationQuit()
	{
		if (isTracking)
		{
			FinishTracking(LevelOutcome.CLOSED);
		}
	}	
}
