/*
 * Static helpers change the player's coin and berry balances held in the save service's player
 * data, then notify listeners and analytics. Each add or remove method writes the change, reads
 * the stored total back, and raises the matching count-changed event with the signed delta, the
 * new total, a floater flag and a world position. It then reports to analytics unless the effector
 * is the opt-out value: SYSTEM for coins, IGNORE for berries. Every method returns the total read
 * after the write.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class SmurfInventory : MonoBehaviour
	{
		public static event System.Action<int, int, bool, Vector3> CoinCountChanged;

		public static event System.Action<int, int, bool, Vector3> SmurfBerryCountChanged;

		/// <summary>
		/// A missing instance is logged but still returned, so the playerData access that follows
		/// throws.
		/// </summary>
		private static SmurfsSaveService saveService
		{
			get
			{
				if (SmurfsSaveService.Instance == null)
				{
					LogIt.Error("SmurfInventory", "null SmurfsSaveService.Instance");
				}

				return SmurfsSaveService.Instance;
			}
		}

		public static int coinCount => saveService.playerData.GetCoins();

		public static int smurfBerryCount => saveService.playerData.GetSmurfBerries();

		public static int AddCoins(int amountToAdd, CoinEffector effector, string transactionId = null, bool showFloater = false, Vector3 worldPos = default(Vector3))
		{
			// Zero or negative amounts are only logged, and the amount is still applied, so a
			// negative value lowers the balance.
			if (amountToAdd <= 0)
			{
				LogIt.Error("SmurfInventory", "AddCoins with effector " + effector.ToString() + " is being used to remove coins.");
			}

			if (transactionId != null)
			{
				saveService.playerData.AddCoins(amountToAdd, transactionId);
			}
			else
			{
				saveService.playerData.AddCoins(amountToAdd);
			}

			int coins = saveService.playerData.GetCoins();

			if (SmurfInventory.CoinCountChanged != null)
			{
				SmurfInventory.CoinCountChanged(amountToAdd, coins, showFloater, worldPos);
			}

			if (effector != CoinEffector.SYSTEM)
			{
				Sony.Analytics.Coins_Event(effector, amountToAdd, string.Empty);
			}

			Sony.Analytics.UpdateCoinCurrency();

			return coins;
		}

		public static int RemoveCoins(int amountToRemove, CoinEffector effector, string details = null)
		{
			// The balance before removal is kept so that the crossing checks below fire only on
			// the call that moves it across a line. For example, 1200 minus 300 gives 900 and
			// reports the drop below 1000 once, while a later 900 minus 100 does not.
			int lowCoinThreshold = GameConstants.GetInt("LOW_COIN_THRESHOLD");
			int coinsBeforeRemoval = saveService.playerData.GetCoins();

			saveService.playerData.AddCoins(-amountToRemove);
			int coins = saveService.playerData.GetCoins();

			if (SmurfInventory.CoinCountChanged != null)
			{
				SmurfInventory.CoinCountChanged(-amountToRemove, coins, false, Vector3.zero);
			}

			if (effector != CoinEffector.SYSTEM)
			{
				Sony.Analytics.Coins_Event(effector, -amountToRemove, details);
			}

			if (coinsBeforeRemoval >= 1000 && coins < 1000)
			{
				Sony.Analytics.Coins_Event(CoinEffector.BELOW_1000, coins, effector.ToString());
			}

			// With a threshold of 50, going from 60 to 40 requests the low-coins message, but
			// going from 40 to 20 does not.
			if (saveService.playerData.GetCoins() <= lowCoinThreshold && coinsBeforeRemoval > lowCoinThreshold)
			{
				Sony.IAM.Request("iam.lowCoinsReached");
			}

			// The requested amount is added to the spent tally, not the change measured in the
			// stored balance.
			UserLevelStats.currencySpentSoft += amountToRemove;

			Sony.Analytics.UpdateCoinCurrency();

			return coins;
		}

		public static int AddBerries(int amountToAdd, BerryEffector effector, string transactionId = null, bool showFloaters = false)
		{
			// Unlike coins, zero passes without a log here, and negative amounts are logged but
			// still applied.
			if (amountToAdd < 0)
			{
				Debug.LogErrorFormat("AddBerries with effector {0} is being used to remove Smurfberries.", effector.ToString());
			}

			saveService.playerData.AddSmurfBerries(amountToAdd, transactionId);
			int num = saveService.playerData.GetSmurfBerries();

			if (SmurfInventory.SmurfBerryCountChanged != null)
			{
				SmurfInventory.SmurfBerryCountChanged(amountToAdd, num, showFloaters, Vector3.zero);
			}

			if (effector != BerryEffector.IGNORE)
			{
				Sony.Analytics.Smurfberries_Event(effector, amountToAdd, string.Empty);
			}

			Sony.Analytics.UpdateSmurfberryCurrency();

			return num;
		}

		public static int RemoveBerries(int amountToRemove, BerryEffector effector, string details = null)
		{
			// Removals skip the sign check and the transaction id, and never request a floater.
			saveService.playerData.AddSmurfBerries(-amountToRemove);
			int num = saveService.playerData.GetSmurfBerries();

			if (SmurfInventory.SmurfBerryCountChanged != null)
			{
				SmurfInventory.SmurfBerryCountChanged(-amountToRemove, num, false, Vector3.zero);
			}

			if (effector != BerryEffector.IGNORE)
			{
				Sony.Analytics.Smurfberries_Event(effector, -amountToRemove, details);
			}

			Sony.Analytics.UpdateSmurfberryCurrency();

			return num;
		}
	}
}
