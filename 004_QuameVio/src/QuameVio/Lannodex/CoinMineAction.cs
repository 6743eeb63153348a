/*
 * A PlayMaker action that spawns coin bags through the scene's CoinBagController and then finishes
 * at once.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class CoinMineAction : CollectionAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            Object.FindObjectOfType<CoinBagController>().SpawnCoinBags();
            Finish();
        }
    }
}
