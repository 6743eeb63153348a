/*
 * Rewards the player after a challenge ends when ChallengeManager says a reward is due. First the
 * challenge end popup opens for the player's id. If it reports that no rank was found, it closes,
 * a generic no-internet event runs, and the action finishes with no reward. If it closes normally,
 * a jeweled-chest reward chosen by the player's rank is shown in the shared RewardSequencePopup.
 * When that is done, the reward is added to the inventory, challengeRewardCollected is set, data
 * is saved, challenge mode is set up again, and the action finishes.
 */
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class RewardPlayerIfChallengeCompleteAction : CollectionAction
    {
        RewardData m_rewardData;
        ChallengeEndPopup m_challengeEndPopup;

        public override void OnEnter()
        {
            base.OnEnter();

            if (ChallengeManager.ShouldRewardPlayerIfChallengeComplete())
            {
                OpenChallengeEndPopup();
            }
            else
            {
                Finish();
            }
        }

        void OpenChallengeEndPopup()
        {
            // Any missing service or player data ends the action here, so the later callbacks can
            // use them without null checks.
            if (popupService == null || saveService == null || saveService.playerData == null)
            {
                LogIt.Error(this, "Null popupService or playerData.");
                Finish();
                return;
            }

            m_challengeEndPopup = popupService.GetPopup<ChallengeEndPopup>("ChallengeEndPopup");
            if (m_challengeEndPopup == null)
            {
                LogIt.Error(this, "Null m_challengeEndPopup. Cannot open.");
                Finish();
                return;
            }

            // Both handlers are removed together in CloseChallengeEndPopup, whichever event fires
            // first.
            m_challengeEndPopup.RankNotFoundEvent += HandleRankNotFoundEventChallengeEndPopup;
            m_challengeEndPopup.CloseEvent += HandleCloseChallengeEndPopup;

            m_challengeEndPopup.InitPopup(saveService.playerData.playerId);

            // Opening with OpenAndCloseOthers clears other popups so the end popup is the only one
            // shown.
            popupService.OpenAndCloseOthers(m_challengeEndPopup);
        }

        void CloseChallengeEndPopup()
        {
            m_challengeEndPopup.RankNotFoundEvent -= HandleRankNotFoundEventChallengeEndPopup;
            m_challengeEndPopup.CloseEvent -= HandleCloseChallengeEndPopup;
            popupService.ClosePopup(m_challengeEndPopup);
        }

        /// <summary>
        /// A failed rank lookup grants nothing; the action finishes only when the network error
        /// popup closes.
        /// </summary>
        void HandleRankNotFoundEventChallengeEndPopup()
        {
            CloseChallengeEndPopup();
            NetworkServiceErrorHandler.CallGenericNoInternetEvent(HandleNetworkErrorPopupClosed);
        }

        void HandleCloseChallengeEndPopup()
        {
            CloseChallengeEndPopup();
            OpenRewardSequencePopup();
        }

        public void OpenRewardSequencePopup()
        {
            RewardSequencePopup popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");

            popup.rewardSequenceType = RewardSequenceType.HEFTYSCHALLENGE;
            popup.chestType = ChestType.Jeweled;
            // The reward is chosen from the static ActiveChallengeData.playerRank, not from any
            // value passed through the popup.
            m_rewardData = RewardSystemService.Instance.GetRewardBasedOnRankForHeftysChallenge(ActiveChallengeData.playerRank);
            popup.ClearRewards();

            // NPCUnlock entries are not shown, and any booster whose rolled quantity is zero or
            // less is skipped with a warning.
            foreach (BoosterTouple boosterTouple in m_rewardData.boosters)
            {
                if (boosterTouple.booster != BoosterType.NPCUnlock)
                {
                    int quantity = boosterTouple.GetRolledQuantity();
                    if (quantity > 0)
                    {
                        popup.SetBoosterReward(boosterTouple.booster, quantity);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Quantity is 0.");
                    }
                }
            }

            // Subscribed just before opening; CloseRewardSequencePopup removes it so the shared
            // popup holds no stale handler.
            popup.DoneEvent += OnRewardSequenceDone;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        void OnRewardSequenceDone()
        {
            CloseRewardSequencePopup();
            // The reward is granted and the collected flag is set before Save(true), so both are
            // saved together.
            RewardSystemService.Instance.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.HEFTYSCHALLENGE);
            saveService.playerData.challengeRewardCollected = true;
            saveService.Save(true);

            // Challenge mode is set up again after the save and before Finish, so it reads the
            // updated data.
            collectionController.InitializeChallengesMode();
            Finish();
        }

        void CloseRewardSequencePopup()
        {
            RewardSequencePopup popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.DoneEvent -= OnRewardSequenceDone;
            popupService.ClosePopup(popup);
        }

        void HandleNetworkErrorPopupClosed()
        {
            Finish();
        }
    }
}
