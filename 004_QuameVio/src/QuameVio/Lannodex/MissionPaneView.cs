/*
 * Builds and maintains the list of quest items in a pane from QuestManager state. ShowPane creates
 * items and HidePane destroys them. Item reset and collect events open the change-quest and reward
 * popups through the popup service. m_selectedQuestItem carries the chosen item from those popups
 * to their callbacks. LoadContent subscribes to QuestManager.RefreshEvent so new quests add items
 * while the pane is shown, and DestroyContent and OnDestroy unsubscribe.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex {
	public class MissionPaneView : MonoBehaviour {
		// INSPECTOR
		[SerializeField] IconDatabase m_iconDb;
		[SerializeField] ActiveQuestItem m_activeQuestItemPrefab;
		[SerializeField] CooldownQuestItem m_cooldownQuestItemPrefab;
		[SerializeField] LockedQuestItem m_lockedQuestItemPrefab;
		[SerializeField] Transform m_attachPoint;
		[SerializeField] GameObject m_noQuestObject;

		// PRIVATES
		CooldownQuestItem m_cooldownQuestItem;
		ActiveQuestItem m_selectedQuestItem;
		RewardData m_rewardData;

		List<ActiveQuestItem> m_activeQuestItems = new List<ActiveQuestItem>(3);
		List<LockedQuestItem> m_lockedQuestItems = new List<LockedQuestItem>(3);

		
		// GET
		IPopupService popupService { get { return NewPopupService.Instance; } }
		SmurfsSaveService saveService { get { return SmurfsSaveService.Instance; } }
		
		
		/// <summary>
		/// The pane starts hidden until ShowPane is called.
		/// </summary>
		void Start() {
			if (gameObject.activeSelf) {
				gameObject.SetActive(false);
			}
		}

		void OnDestroy() {
			QuestManager.RefreshEvent -= OnNewQuest;
		}

		public void ShowPane() {
			gameObject.SetActive(true);
			LoadContent();
		}

		public void HidePane() {
			DestroyContent();
			gameObject.SetActive(false);
		}

		void RefreshContent() {
			DestroyContent();
			LoadContent();
		}

		// CONTENT
		void LoadContent() {
			// With quests off, the no-quest notice shows and no items are made. The refresh event
			// is still subscribed below.
			if (!QuestManager.IsOn()) {
				m_noQuestObject.SetActive(true);
			} else {
				m_noQuestObject.SetActive(false);
				if (QuestManager.IsUnlocked()) {
					List<Quest> activeQuests = QuestManager.GetActiveQuests();
					foreach (Quest activeQuest in activeQuests) {
						ActiveQuestItem activeQuestItem = Instantiate(m_activeQuestItemPrefab, m_attachPoint);
						m_activeQuestItems.Add(activeQuestItem);
						activeQuestItem.Init(activeQuest);
						activeQuestItem.SetCanReset(QuestManager.CanChangeQuest());
						// The new flag is read before SetQuestAsSeen marks the quest, so it
						// appears only on the first showing of each quest.
						activeQuestItem.SetNewQuest(!QuestManager.IsQuestSeen(activeQuest));
						activeQuestItem.ResetEvent += OnQuestResetRequested;
						activeQuestItem.CollectEvent += OnQuestCollectRequested;
						QuestManager.SetQuestAsSeen(activeQuest);
					}

					// With fewer than three active quests and another one coming, a cooldown item
					// shows the next refresh time after the active items.
					if (activeQuests.Count < 3 && QuestManager.HasNextQuest()) {
						m_cooldownQuestItem = Instantiate(m_cooldownQuestItemPrefab, m_attachPoint);
						m_cooldownQuestItem.Init(QuestManager.GetNextRefreshTime());
					}

					m_noQuestObject.SetActive(m_activeQuestItems.Count <= 0 && !QuestManager.HasNextQuest());
				} else {
					// While quests are locked, three placeholder items are shown instead.
					for (int i = 0; i < 3; i++) {
						LockedQuestItem lockedQuestItem = Instantiate(m_lockedQuestItemPrefab, m_attachPoint);
						m_lockedQuestItems.Add(lockedQuestItem);
					}
				}
			}

			QuestManager.RefreshEvent += OnNewQuest;
		}

		/// <summary>
		/// Clearing the lists and nulling the cooldown item lets LoadContent and OnQuestComplete
		/// rebuild from nothing.
		/// </summary>
		void DestroyContent() {
			foreach (ActiveQuestItem activeQuestItem in m_activeQuestItems) {
				Destroy(activeQuestItem.gameObject);
			}
			m_activeQuestItems.Clear();

			foreach (LockedQuestItem lockedQuestItem in m_lockedQuestItems) {
				Destroy(lockedQuestItem.gameObject);
			}
			m_lockedQuestItems.Clear();

			if (m_cooldownQuestItem) {
				Destroy(m_cooldownQuestItem.gameObject);
				m_cooldownQuestItem = null;
			}

			QuestManager.RefreshEvent -= OnNewQuest;
		}

		void OnQuestResetRequested(ActiveQuestItem activeQuestItem) {
			OpenResetConfirmationPopup(activeQuestItem);
		}

		/// <summary>
		/// Analytics is logged on the collect request, before the reward popup opens.
		/// </summary>
		void OnQuestCollectRequested(ActiveQuestItem activeQuestItem) {
			Sony.Analytics.PapasQuest_Event(PapasQuestEffector.REWARDED, activeQuestItem.quest);
			m_selectedQuestItem = activeQuestItem;
			OpenRewardSequencePopup(activeQuestItem.quest.questData.rewardType);
		}

		void UpdateActiveButtonCanReset() {
			foreach (ActiveQuestItem activeQuestItem in m_activeQuestItems) {
				activeQuestItem.SetCanReset(QuestManager.CanChangeQuest());
			}
		}

		/// <summary>
		/// Takes the last active quest as the one just added and appends an item for it. Once three
		/// are active, the cooldown item is removed. Otherwise it is moved back to the end of the
		/// list with the new refresh time.
		/// </summary>
		void OnNewQuest() {
			List<Quest> activeQuests = QuestManager.GetActiveQuests();

			if (activeQuests.Count >= 3) {
				if (m_cooldownQuestItem) {
					Destroy(m_cooldownQuestItem.gameObject);
					m_cooldownQuestItem = null;
				}
			}

			Quest newQuest = activeQuests[activeQuests.Count - 1];
			ActiveQuestItem activeQuestItem = Instantiate(m_activeQuestItemPrefab, m_attachPoint);
			m_activeQuestItems.Add(activeQuestItem);
			activeQuestItem.Init(newQuest);
			activeQuestItem.SetCanReset(QuestManager.CanChangeQuest());
			activeQuestItem.SetNewQuest(true);
			activeQuestItem.ResetEvent += OnQuestResetRequested;
			activeQuestItem.CollectEvent += OnQuestCollectRequested;
			QuestManager.SetQuestAsSeen(newQuest);

			if (m_cooldownQuestItem != null) {
				m_cooldownQuestItem.transform.SetAsLastSibling();
				m_cooldownQuestItem.Init(QuestManager.GetNextRefreshTime());
			}
		}

		void OnQuestComplete() {
			// Once a finished quest frees a slot, the cooldown item is recreated if none exists
			// and another quest is coming.
			if (m_activeQuestItems.Count < 3 && !m_cooldownQuestItem && QuestManager.HasNextQuest()) {
				m_cooldownQuestItem = Instantiate(m_cooldownQuestItemPrefab, m_attachPoint);
				m_cooldownQuestItem.Init(QuestManager.GetNextRefreshTime());
			}

			m_noQuestObject.SetActive(m_activeQuestItems.Count <= 0 && !QuestManager.HasNextQuest());
		}

		// CONFIRM POPUP
		void OpenResetConfirmationPopup(ActiveQuestItem selectedQuestItem) {
			m_selectedQuestItem = selectedQuestItem;
			// Handlers attach on each open and detach in CloseResetConfirmationPopup, so repeated
			// opens do not stack them.
			ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("ChangeQuestPopup");
			popup.ConfirmEvent += ConfirmationPopupConfirmClicked;
			popup.CancelEvent += ConfirmationPopupCancelClicked;
			popupService.OpenAndGoToFrontOfQueue(popup);
		}

		void ConfirmationPopupConfirmClicked() {
			CloseResetConfirmationPopup();
			StartCoroutine(ChangeQuestSequence());
		}

		void ConfirmationPopupCancelClicked() {
			CloseResetConfirmationPopup();
		}

		void CloseResetConfirmationPopup() {
			ConfirmCancelPopup popup = popupService.GetPopup<ConfirmCancelPopup>("ChangeQuestPopup");
			popup.ConfirmEvent -= ConfirmationPopupConfirmClicked;
			popup.CancelEvent -= ConfirmationPopupCancelClicked;
			popupService.ClosePopup(popup);
		}

		/// <summary>
		/// The item's close animation gets 0.2 seconds. The same item object is then reused for the
		/// replacement quest. Reset buttons on every item are refreshed, since changing a quest can
		/// change whether changes are still allowed.
		/// </summary>
		IEnumerator ChangeQuestSequence() {
			m_selectedQuestItem.Close();
			yield return new WaitForSeconds(0.2f);

			Quest newQuest = QuestManager.ChangeQuest(m_selectedQuestItem.quest);
			UpdateActiveButtonCanReset();

			m_selectedQuestItem.Init(newQuest);
			m_selectedQuestItem.SetNewQuest(true);
			m_selectedQuestItem.ResetAnimation();

			SmurfsSaveService.Instance.Save(false);
		}

		// PAYOUT
		void OpenRewardSequencePopup(ChestType chestType) {
			// Rewards are scaled to the next level to play, so a highest completed index of 9 asks
			// for level 10.
			m_rewardData = RewardSystemService.Instance.GetRewardForChestType(saveService.playerData.highestLevelCompletedIndex + 1, chestType);

			RewardSequencePopup rewardSequencePopup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
			rewardSequencePopup.chestType = chestType;
			rewardSequencePopup.rewardSequenceType = RewardSequenceType.PAPAQUEST;
			rewardSequencePopup.ClearRewards();
			foreach (BoosterTouple booster in m_rewardData.boosters) {
				// NPC unlocks are left out of the popup, and zero-quantity rolls are skipped with
				// a warning. m_rewardData still holds every entry.
				if (booster.booster != BoosterType.NPCUnlock) {
					int quantity = booster.GetRolledQuantity();

					if (quantity > 0) {
						rewardSequencePopup.SetBoosterReward(booster.booster, quantity);
					} else {
						Debug.LogWarning("Quantity is 0.");
					}
				}
			}

			rewardSequencePopup.DoneEvent += OnRewardSequenceDone;
			popupService.OpenAndGoToFrontOfQueue(rewardSequencePopup);
		}

		/// <summary>
		/// Order matters here. The reward goes into the inventory and is saved before the item is
		/// destroyed and the quest completed, and OnQuestComplete then uses the reduced item list.
		/// </summary>
		void OnRewardSequenceDone() {
			CloseRewardSequencePopup();
			RewardSystemService.Instance.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.PAPAQUEST);
			saveService.Save(true);

			Quest quest = m_selectedQuestItem.quest;
			m_activeQuestItems.Remove(m_selectedQuestItem);
			Destroy(m_selectedQuestItem.gameObject);
			QuestManager.CompleteQuest(quest);
			OnQuestComplete();
		}

		void CloseRewardSequencePopup() {
			RewardSequencePopup rewardSequencePopup = popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
			rewardSequencePopup.DoneEvent -= OnRewardSequenceDone;
			popupService.ClosePopup(rewardSequencePopup);
		}
		
		
		void Update() {
			// Pressing B completes the first active item whose object still exists, with no reward
			// popup, inventory update or save.
			if (Input.GetKeyDown(KeyCode.B)) {
				for (int i = 0; i < m_activeQuestItems.Count; i++) {
					ActiveQuestItem activeQuestItem = m_activeQuestItems[i];
					if (activeQuestItem) {
						Quest quest = activeQuestItem.quest;
						Destroy(m_activeQuestItems[i].gameObject);
						m_activeQuestItems.RemoveAt(i);
						QuestManager.CompleteQuest(quest);
						OnQuestComplete();
						break;
					}
				}
			}
		}
	}
}
