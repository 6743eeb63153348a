/*
 * PlayMaker action that sets CoinShopFtueManager.isNewPlayer from the player's coin transactions,
 * logs the result and finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class CheckIfNewPlayerAction : CollectionAction {

		public CheckIfNewPlayerAction () {
		}
		public override void OnEnter () 
		{
			base.OnEnter ();
			SmurfsPlayerData playerData = saveService.playerData;
			Dictionary<string, int> coinTransactions = playerData.coinTransactions;
			// The local flag is true when either key is present. The manager receives its
			// negation, so isNewPlayer ends up true only when neither key is recorded.
			bool isNewPlayer = coinTransactions.ContainsKey ("e474d574") || coinTransactions.ContainsKey ("NewGame");

            CoinShopFtueManager.isNewPlayer = !isNewPlayer;
            LogIt.Log(this, "isNewPlayer:" + CoinShopFtueManager.isNewPlayer);

			Finish();
		}
	}
}
