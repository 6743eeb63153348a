/*
 * Pays out a completed minimap event. If the manager says the player should be rewarded, a
 * jeweled-chest reward is rolled and shown in the shared RewardSequencePopup, together with any
 * NPC the event grants. When that sequence ends, an NPC reward first plays the placement sequence
 * onto the placemat, and then the event-completed popup opens. Closing that popup adds the rewards
 * to the inventory, completes the event, saves, hides the minimap HUD and finishes the action.
 * Each popup and sequence handler is subscribed just before opening and unsubscribed on close, so
 * a reused popup never runs a handler twice.
 */
using HutongGames.PlayMaker;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.MinimapEvent;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [ActionCategory("Collection")]
    public class PopMinimapRewardIfCompletedAction : CollectionAction
    {
        /// <summary>
        /// Per-run state shared between the chained callbacks; OnEnter resets it because the action
        /// instance can be entered again.
        /// </summary>
        bool m_didRewardNpc;
        string m_rewardedNpcId;
        CollectNpcAnimController m_npcAnimationController;
        /// <summary>
        /// Kept so the same reward object can get the NPC unlock appended and later be granted as a
        /// whole.
        /// </summary>
        RewardData m_rewardData;

        string m_minimapFBShareTextId = string.Empty;
        string m_minimapFBShareImageFilename = string.Empty;

        public override void OnEnter()
        {
            base.OnEnter();

            m_didRewardNpc = false;
            m_rewardedNpcId = null;
            m_npcAnimationController = null;

            MinimapEventData currentEventData = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();

            // Both conditions are needed: without an active or upcoming event, or without a
            // pending reward, nothing opens and the action ends.
            if (currentEventData != null && MinimapEventManager.Instance.ShouldRewardUserForTheCurrentEvent())
            {
                OpenRewardSequencePopup();

                Sony.Analytics.Minimap_Event(MinimapEffector.REWARDED);
            }
            else 
            {
                Finish();
            }
        }

        public void OpenRewardSequencePopup()
        {
            RewardSequencePopup popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");

            popup.rewardSequenceType = RewardSequenceType.MINIMAP;
            popup.chestType = ChestType.Jeweled;
            // The roll depends on the player's highest completed level index and always uses the
            // Jeweled chest table.
            m_rewardData = RewardSystemService.Instance.GetRewardForChestType(saveService.playerData.highestLevelCompletedIndex, ChestType.Jeweled);
            popup.ClearRewards();

            // NPCUnlock entries are left out here, because an NPC is shown through SetNpcReward
            // instead; other boosters appear only if their rolled quantity is above zero.
            foreach (BoosterTouple boosterTouple in m_rewardData.boosters)
            {
                if (boosterTouple.booster != BoosterType.NPCUnlock)
                {
                    // Each booster is rolled once, and that value is the one shown.
                    int quantity = boosterTouple.GetRolledQuantity();
                    if (quantity > 0)
                    {
                        popup.SetBoosterReward(boosterTouple.booster, quantity);
                    }
                    else
                    {
                        Debug.LogWarning("Quantity is 0.");
                    }
                }
            }

            MinimapEventData currentEvent = minimapEventManager.GetActiveOrUpcomingEvent();
            {
                // A null or empty result means this event grants no NPC, and the plain reward path
                // is taken on Done.
                string npcReward = minimapEventManager.GetNpcReward(currentEvent);

                if (!string.IsNullOrEmpty(npcReward))
                {
                    m_didRewardNpc = true;
                    m_rewardedNpcId = npcReward;

                    popup.SetNpcReward(npcReward);
                }

                // Subscribed just before opening; CloseRewardSequencePopup removes it.
                popup.DoneEvent += OnRewardSequenceDone;
                popupService.OpenAndGoToFrontOfQueue(popup);
            }
        }

        void OnRewardSequenceDone()
        {
            RewardSequencePopup popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");

            if (m_didRewardNpc)
            {
                // The animation controller is taken before the popup closes so the placement
                // sequence can carry the NPC shown in it onto the placemat.
                m_npcAnimationController = popup.npcAnimationController;

                CloseRewardSequencePopup();
                PlayNpcPlacementSequence();
            }
            else
            {
                CloseRewardSequencePopup();
                OpenMinimapEventCompletedPopup();
            }
        }

        void CloseRewardSequencePopup()
        {
            RewardSequencePopup popup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            // Unsubscribing stops a later use of the shared popup from calling back into this
            // action.
            popup.DoneEvent -= OnRewardSequenceDone;
            popupService.ClosePopup(popup);
        }

        void PlayNpcPlacementSequence()
        {
            BasePlaceableData basePlaceableData;
            // The Try result is not checked; basePlaceableData goes on to the sequence as it was
            // returned.
            smurfDatabase.TryGetBasePlaceableData(m_rewardedNpcId, out basePlaceableData);
            NpcType npcType = smurfDatabase.GetNpcType(m_rewardedNpcId);

            hud.placeNpcToPlacematSequence.SequenceDoneEvent += OnPlaceNpcToPlacematSequenceDone;
            hud.placeNpcToPlacematSequence.StartSequence(PlacematViewModel, PanesController, hud, basePlaceableData, npcType, m_npcAnimationController);
        }

        void OnPlaceNpcToPlacematSequenceDone()
        {
            hud.placeNpcToPlacematSequence.SequenceDoneEvent -= OnPlaceNpcToPlacematSequenceDone;

            // The NPC unlock is appended only after placement, so it is granted together with the
            // rolled boosters when the completed popup closes.
            BoosterTouple npcUnlockBooster = new BoosterTouple();
            npcUnlockBooster.NPCID = m_rewardedNpcId;
            npcUnlockBooster.booster = BoosterType.NPCUnlock;
            m_rewardData.boosters.Add(npcUnlockBooster);

            OpenMinimapEventCompletedPopup();
        }

        void OpenMinimapEventCompletedPopup()
        {
            LannodexMinimapEventCompletedPopup popup = popupService.GetPopup<LannodexMinimapEventCompletedPopup>("SmurfsMinimapEventCompletedPopup");

            popup.CloseEvent += MinimapCompletedPopupOnCloseEvent;
            popupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// Shows the no internet popup.
        /// This closes all popups and waits until popup service has finished closing everything.
        /// This is so that an eventual popup for maps don't call close and the collection scene is able to process
        /// the next action sequence.
        /// </summary>
        IEnumerator ReportNoInternet()
        {
            popupService.CloseAllPopups();

            yield return new WaitWhile(() =>
                                          {
                                              return popupService.isTransitioning || popupService.activePopup != null;
                                          });

            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.2f);

            NetworkServiceErrorHandler.CallGenericNoInternetEvent(Finish);
        }

        void MinimapCompletedPopupOnCloseEvent()
        {
            // Rewards go into the inventory and the event is completed before the save, so the
            // Save(true) call holds both.
            RewardSystemService.Instance.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.MINIMAP);
            minimapEventManager.CompleteCurrentEvent();
            saveService.Save(true);

            // Badges are rebuilt after the save to reflect the new inventory state.
            PanesController.InitBadges();
            CloseMinimapEventCompletedPopup();
            hud.minimapHud.HideHUD();
            Finish();
        }

        void CloseMinimapEventCompletedPopup()
        {
            LannodexMinimapEventCompletedPopup popup = popupService.GetPopup<LannodexMinimapEventCompletedPopup>("SmurfsMinimapEventCompletedPopup");

            popup.CloseEvent -= MinimapCompletedPopupOnCloseEvent;
            popupService.ClosePopup(popup);
        }
    }
}
