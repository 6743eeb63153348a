/*
 * PlayMaker action that decides whether to run the coin shop first-time flow and keeps the state
 * active until that flow completes. OnEnter ends the flow at once for players below the level
 * threshold or who have already seen the popup. Otherwise it clears the FSM's NoFTUE bool and
 * starts the flow. OnUpdate then polls CoinShopFtueManager.flowComplete and starts a single 1.5
 * second delay, after which Finish is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.Lannodex;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class CoinShopFTUEAction : CollectionAction
    {
        #region Private variables
        /// <summary>
        /// Guards OnUpdate so that the delay coroutine starts only once per entry; OnEnter resets
        /// it so that a re-entered state can trigger again.
        /// </summary>
        private bool m_triggerdEndFtue;
        #endregion // Private variables

        #region Playmaker Callbacks
        public override void OnEnter()
        {
            base.OnEnter();
            m_triggerdEndFtue = false;

            // Is new player, directly end FTUE
            if (saveService.playerData.highestLevelCompletedIndex < 5)
            {
                CoinShopFtueManager.FinishFTUE(false);
                Finish();
                return;
            }

            // If FTUE is already shown once, end it,
            // donot track
            if (saveService.playerData.coinShopFTUEPopupShown == true)
            {
                CoinShopFtueManager.FinishFTUE(true);
                Finish();
                return;
            }

            // The null check covers an FSM that has no NoFTUE variable, in which case the write is
            // skipped.
            var noFtue = Fsm.GetFsmBool("NoFTUE");
            if(noFtue != null)
            {
                noFtue.Value = false;
            }
            CoinShopFtueManager.StartFTUE();
        }

        public override void OnUpdate()
        {
            // Checked every frame until the manager reports completion; the flag then stops any
            // further coroutine starts.
            if(m_triggerdEndFtue == false && CoinShopFtueManager.flowComplete)
            {
                m_triggerdEndFtue = true;
                StartCoroutine(DelayForNextFTUE());
            }
        }
        #endregion // Playmaker Callbacks

        #region Helper Functions

        private IEnumerator DelayForNextFTUE()
        {
            // The state stays active for 1.5 seconds after the flow completes before it finishes.
            yield return new WaitForSeconds(1.5f);
            Finish();
        }

        #endregion // Helper Functions
    }
}
