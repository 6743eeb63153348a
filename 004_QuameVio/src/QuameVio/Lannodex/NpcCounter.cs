/*
 * Shows how many placemat NPCs can hold coins, and opens the NPC tab when the counter is clicked.
 * When a placemat presenter is assigned, a coroutine polls the presenter's model and writes each
 * changed count to the label and to the saved player data. Without a presenter, it only shows the
 * last saved count. The click handler checks the input lock, the controller reference and the
 * absence of an active popup.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class NpcCounter : MonoBehaviour, IPointerClickHandler {
        [SerializeField] Text m_npcCountText;
        [SerializeField] PlacematPresenter m_placematPresenter;
        [SerializeField] CollectionPanesController m_collectionPanesController;

        SmurfsSaveService m_saveService {
            get {
                return SmurfsSaveService.Instance;
            }
        }

        void OnEnable () {
            // The label is reset to 0 on each enable, and any earlier polling is stopped before a
            // new one starts.
            m_npcCountText.text = 0.ToString();
            StopAllCoroutines();
            if (m_placematPresenter != null) {
                StartCoroutine(UpdateNpcCountRoutine());
            } else {
                m_npcCountText.text = m_saveService.playerData.unlockedNpcCount.ToString();
            }
        }

        IEnumerator UpdateNpcCountRoutine () {
            // Two frames pass before the first read of the presenter's model.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // Because previousCount starts at 0, a count of 0 is never written. The label keeps
            // the 0 set in OnEnable.
            int previousCount = 0;

            while (enabled) {
                int updatedNpcCount = GetLatestNpcCount();
                if (updatedNpcCount != previousCount) {
                    if (m_npcCountText == null) {
                        LogIt.Error(this, "null m_npcCountText");
                    } else {
                        // Each change is saved, so that the presenter-less path in OnEnable can
                        // later show the same number.
                        m_saveService.playerData.unlockedNpcCount = updatedNpcCount;
                        m_npcCountText.text = updatedNpcCount.ToString();
                    }
                    previousCount = updatedNpcCount;

                    // After a change, the next check runs on the next frame. When nothing changes,
                    // it waits 0.2 seconds instead.
                    yield return null;
                } else {
                    yield return new WaitForSeconds(0.2f);
                }
            }
        }
        
        int GetLatestNpcCount () {
            if (m_placematPresenter == null) {
                LogIt.Error(this, "null m_placematPresenter");
                return 0;
            }

            // A missing model or an empty NPC array returns 0, which the polling loop treats as no
            // change from its starting value.
            if (m_placematPresenter.Model.npcs == null || m_placematPresenter.Model.npcs.Length <= 0) {
				LogIt.Error(this, "missing NPCs.");
				return 0;
			}

			int count = 0;

            int nonNpcCount = 0;

			for (int i = 0; i < m_placematPresenter.Model.npcs.Length; i++) {
				var npc = m_placematPresenter.Model.npcs[i];
				// Only NPCs with canHasCoins are counted. With 10 entries of which 7 have the
				// flag, this returns 7, and nonNpcCount is 3, which is used only in the log.
				if (npc.canHasCoins) {
					count++;
				} else {
                    nonNpcCount++;
                }
			}

            if (count <= 0) {
                LogIt.Error(this, "count is unexpectedly zero or less. count: " + count + ". nonNpcCount: " + nonNpcCount);
            }

			return count;
        }

        void OnDisable () {
            StopAllCoroutines();
        }

        public void OnPointerClick (PointerEventData eventData) {
            // InputLocker.allowedInputs is a bit mask, and the click is ignored when the PAUSE bit
            // is clear.
            if ((InputLocker.allowedInputs & InputLocker.Inputs.PAUSE) == 0) {
                LogIt.Warn(this, "Not opening the Smurf inventory because InputLocker.Inputs.PAUSE is not allowed.");
                return;
            }

            if (m_collectionPanesController == null) {
                LogIt.Error(this, "Not opening the Smurf inventory because we have no reference to the controller panes.");
                return;
            }

            // When a popup is active, the click does nothing and no analytics event is sent.
            if (NewPopupService.Instance.activePopup == null) {
                m_collectionPanesController.HandleSmurfsTabClick();
                Sony.Analytics.Basic_Event("CollectionHudSmurfCounter");
            }
        }
    }
}
