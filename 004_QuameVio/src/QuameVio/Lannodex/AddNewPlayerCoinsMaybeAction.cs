/*
 * PlayMaker action that grants starting coins and berries, depending on the player's recorded coin
 * transactions, and saves afterwards. The state finishes on every path, including when the save
 * service or its player data is null.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class AddNewPlayerCoinsMaybeAction : CollectionAction {

		public AddNewPlayerCoinsMaybeAction ()
		{
		}
		public override void OnEnter ()
		{
			base.OnEnter ();
			if (saveService != null && saveService.playerData != null)
			{
				SmurfsPlayerData playerData = saveService.playerData;
				Dictionary<string, int> coinTransactions = playerData.coinTransactions;
				// The flag is true when either transaction key is already recorded, and the grant
				// below runs only when neither key is present. The grant passes "NewGame" as its
				// transaction label.
				bool isNewPlayer = coinTransactions.ContainsKey ("e474d574") || coinTransactions.ContainsKey ("NewGame");

				if (!isNewPlayer) 
				{ //add starting coins, only for new players
				
					// Both amounts come from GameConstants, so they can be tuned without code
					// changes.
					int newCoins = GameConstants.GetInt ( "NEW_USER_COINS" );
					int berryCoins = GameConstants.GetInt ( "NEW_USER_BERRIES" );
					SmurfInventory.AddCoins (  newCoins, CoinEffector.NEWPLAYER, "NewGame" );
					SmurfInventory.AddBerries ( berryCoins, BerryEffector.NEWPLAYER, "NewGame" );
					// The save runs right after the grant, before Finish.
					saveService.Save (true);
				}
				Finish();
			}
			else
			{
				Finish();
			}
		}
	}
}
