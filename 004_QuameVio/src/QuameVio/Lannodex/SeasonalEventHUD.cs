/*
 * Drives the HUD badge for a time-limited seasonal event. It reads the current event state, shows
 * or hides its visuals, animates a progress meter and the timer text, and turns taps into a chain
 * of popups. Start registers the component as the static instance and calls Initialize. Initialize
 * runs Init, which picks between the failure popup, the first-time intro popup and the normal idle
 * HUD. The completed flag comes only from CheckIfComplete, and it switches both the timer display
 * and what OnClick opens. Several popup close handlers end by firing the done callback given to
 * Init, and some re-run Init so the HUD matches the updated event data.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;
using System.Collections;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {

    public class SeasonalEventHUD : MonoBehaviour {
        /// <summary>
        /// Each access returns the current service singleton, so the component never holds its own
        /// reference.
        /// </summary>
        private QuameVio.Popups.IPopupService PopupService {
			get { return QuameVio.Popups.NewPopupService.Instance; }
        }

        private SmurfsSaveService SaveService {
			get { return SmurfsSaveService.Instance; }
        }

        [SerializeField] private CollectionHudManager m_hudManager = null;
        [SerializeField] private Transform m_visualElements = null;
        [SerializeField] private Transform m_timerBar = null;
        [SerializeField] private Text m_timerText = null;

        // HACK-ey hack, this is the colours for the timer text
        [SerializeField] private GradientColor m_timerTextGrade;
        [SerializeField] private Outline m_timerTextOutline;

        [SerializeField] private Color m_timerTextTopColor;
        [SerializeField] private Color m_timerTextBottomColor;
        [SerializeField] private Color m_timerTextOutColor;

        [SerializeField] private Color m_timerTextTopAlertColor;
        [SerializeField] private Color m_timerTextBottomAlertColor;
        [SerializeField] private Color m_timerTextOutAlertColor;
        
        [SerializeField] private ImageFillMeter m_progressMeter = null;
        [SerializeField] private GameObject m_completeText = null;
        [SerializeField] private Animator m_GlowAndBurstAnim = null;

        [SerializeField] private IconDatabase m_iconDatabase = null;


        /// <summary>
        /// Set in Start, so Initialize does nothing until a HUD has started; if several HUDs start,
        /// the last one wins.
        /// </summary>
        private static SeasonalEventHUD instance;
        private ActiveSeasonalEvent m_activeSeasonalEvent;
        /// <summary>
        /// Recomputed only by CheckIfComplete; Init clears it on the normal path so a stale true
        /// cannot survive a re-initialisation.
        /// </summary>
        private bool completed = false;
        private bool payingToWin = false;
        /// <summary>
        /// Keeps Update from opening the reward flow every frame once a paid-to-win event is
        /// complete; Init clears it again.
        /// </summary>
        private bool seasonalEventRewardPaid = false;
        /// <summary>
        /// Limits the intro popup to once per component lifetime, because CloseFtuePopup re-runs
        /// Init while playerHasSeen is still false.
        /// </summary>
        private bool ftueShown = false;

        /// <summary>
        /// Caller callback from OpenRewardSequencePopup; whichever close handler runs first invokes
        /// it and then nulls it, so it fires at most once.
        /// </summary>
        private Action InitialSeasonalRewardSequenceEventDone;
        public float popupSpeed = 0.5f;

        /// <summary>
        /// Init assigns rather than adds, so each Init call replaces the previous done callback.
        /// </summary>
        private event Action m_seasonalEventInitCompleteCallback;
        private CoinStoreFlowController m_coinStoreFlowController;
        private RewardData m_rewardData;

        /// <summary>
        /// Hooking the meter's transition event means completion is re-checked whenever a fill
        /// animation finishes.
        /// </summary>
        public void Start() {
            m_progressMeter.TransitionDoneEvent += CheckIfComplete;
            // Zero scale keeps the badge invisible until Init either sets full scale or plays the
            // grow animation.
            transform.localScale = Vector3.zero;
            instance = this;

            m_activeSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();
            transform.localScale = Vector3.zero;

            // Only the visual children are hidden; Initialize still runs, and Init repeats this
            // check and fires the done callback.
            if (m_activeSeasonalEvent == null || !ServerTime.isServerTimeFetched) {
                HideHUD();
            }
            Initialize();
        }

        public void Update() {
            if (m_activeSeasonalEvent != null) {
                if (completed) {
                    m_timerBar.gameObject.SetActive(false);
                    m_completeText.SetActive(true);

                    // A paid-to-win event skips waiting for a tap: OnClick with completed set
                    // opens the reward sequence, and the flag makes this happen once.
                    if (m_activeSeasonalEvent.paidToWin && !seasonalEventRewardPaid)
                    {
                        seasonalEventRewardPaid = true;
                        OnClick();
                    }
                } 
                else 
                {
                    m_timerText.text = m_activeSeasonalEvent.TimeRemainingText();

                    // Check if near time-out
                    if (ActiveSeasonalEvent.timeRemaining != null
                        && ActiveSeasonalEvent.timeRemaining.Value.TotalHours < 5)
                    {
                        m_timerText.color = m_timerTextTopAlertColor;
                        m_timerTextGrade.firstColor = m_timerTextTopAlertColor;
                        m_timerTextGrade.secondColor = m_timerTextBottomAlertColor;
                        m_timerTextOutline.effectColor = m_timerTextOutAlertColor;
                    }
                    else
                    {
                        m_timerText.color = m_timerTextTopColor;
                        m_timerTextGrade.firstColor = m_timerTextTopColor;
                        m_timerTextGrade.secondColor = m_timerTextBottomColor;
                        m_timerTextOutline.effectColor = m_timerTextOutColor;
                    }


                    // An empty string from the event's time text is replaced by the localized
                    // expired label.
                    if (m_timerText.text == String.Empty) {
                        m_timerText.text = Localization.GetText("Expired");
                    }
                }
            }
        }

        /// <summary>
        /// The stored callback is not cleared after firing, so each later dispatch calls it again.
        /// </summary>
        private void DispatchInitCompleteEvent() {
            if(m_seasonalEventInitCompleteCallback != null) {
                m_seasonalEventInitCompleteCallback();
            }
        }

        private void HideHUD() {
            m_visualElements.gameObject.SetActive(false);
        }

        /// <summary>
        /// Order matters: Init resets completed to false, then CheckIfComplete sets the real value.
        /// The zero passed in only fits the meter callback's signature.
        /// </summary>
        public static void Initialize(Action doneCallback = null) {
            if(instance != null) {
                instance.Init(doneCallback);
                instance.CheckIfComplete(0);
            }
        }

        public void Init(System.Action doneCallback = null) {
            this.m_seasonalEventInitCompleteCallback = doneCallback;
            m_activeSeasonalEvent = SeasonalEventManager.GetCurrentSeasonalEventState();
            transform.localScale = Vector3.zero;

            // Missing event state, missing event data or unfetched server time hide the HUD and
            // end initialisation at once, leaving the flags as they were.
            if(m_activeSeasonalEvent == null || ActiveSeasonalEvent.seasonalEventData == null || !ServerTime.isServerTimeFetched) {
                HideHUD();
                DispatchInitCompleteEvent();
                return;
            }

            // Disable gameplay if paying to win
            if (m_activeSeasonalEvent.paidToWin)
                QuameVio.BubbleShooter.InputLocker.allowedInputs = QuameVio.BubbleShooter.InputLocker.Inputs.NONE;

            // The meter starts at the progress the player last saw and is then given the real
            // ratio as its target. UpdateUserViewedProgress stores that ratio, so with viewed 0.4
            // and actual 0.6 the HUD shakes and fills from 0.4 to 0.6, while the next Init finds
            // both at 0.6 and does neither.
            m_progressMeter.SetInitialValue(SeasonalEventManager.GetUserViewedProgress());

            // HUD Vibration effect should only start once
            if (SeasonalEventManager.GetUserViewedProgress() != m_activeSeasonalEvent.GetProgressRatio()) {
                StartCoroutine(StartHUDShake());
            }

            m_progressMeter.fillAmount = m_activeSeasonalEvent.GetProgressRatio();
            SeasonalEventManager.UpdateUserViewedProgress();

            // If expired, pop failure popup
            if (ActiveSeasonalEvent.timeRemaining != null
                && m_activeSeasonalEvent.GetProgressRatio() < 1.0f)
            {
                if (ActiveSeasonalEvent.timeRemaining.Value.TotalSeconds <= 0.0d 
                    && PopupService.activePopup == null)
                {
                    PopSeasonalEventFailedPopup();
                    return;
                }
            }

            seasonalEventRewardPaid = false;
            completed = false;
            m_timerBar.gameObject.SetActive(true);
            m_completeText.SetActive(false);

            m_visualElements.gameObject.SetActive(true);

            // A seen event shows at full size and reports done immediately; an unseen one grows in
            // and leaves the done callback to the popup chain.
            if (m_activeSeasonalEvent.playerHasSeen) {
                transform.localScale = Vector3.one; //Buffer if we didnt make it grow
                m_GlowAndBurstAnim.SetTrigger("Idle");
                DispatchInitCompleteEvent();
            } else {
                if (!ftueShown) {
                    ftueShown = true;
                    PopFTUE();
                }

                GrowToExist();
                m_GlowAndBurstAnim.SetTrigger("Glow");
            }
        }

        IEnumerator StartHUDShake() {
            // Waits for the end of the current frame before starting the one-second shake.
            yield return new WaitForEndOfFrame();
            transform.DOShakePosition(1, 20, 15, 60);
        }

        public void StartVibrating() {
            // A gentler one-second shake that starts immediately.
            transform.DOShakePosition(1, 1, 10);
        }

        public void PopFTUE() {
            // Hides the badge while the intro popup is up; Init shows it again when the popup
            // closes.
            HideHUD();

            SeasonalEventFTUEPopup popup = PopupService.GetPopup<SeasonalEventFTUEPopup>("SeasonalEventFTUEPopup");
            // Removing before adding keeps exactly one handler on the popup instance the service
            // returns.
            popup.CloseEvent -= CloseFtuePopup;
            popup.CloseEvent += CloseFtuePopup;

            PopupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Reverses PopFTUE: unsubscribes, closes, replays the intro animation, re-runs Init with
        /// the same done callback, then opens the event popup through OnClick.
        /// </summary>
        public void CloseFtuePopup() {
            // Cleanup popup
            SeasonalEventFTUEPopup popup = PopupService.GetPopup<SeasonalEventFTUEPopup>("SeasonalEventFTUEPopup");
            popup.CloseEvent -= CloseFtuePopup;

            PopupService.ClosePopup(popup);

            m_GlowAndBurstAnim.SetBool("Idle", false);
            m_GlowAndBurstAnim.SetTrigger("PopIn");
            m_GlowAndBurstAnim.SetTrigger("Glow");

            // Resume flow
            Init(m_seasonalEventInitCompleteCallback);
            OnClick();
        }

        public void OpenRewardSequencePopup(System.Action closeCallback = null) {
            // Undoes the paid-to-win input lock before the reward flow starts.
            InputLocker.Reset();

            Sony.Analytics.LevelsChallenge_Event(QuestEffector.REWARDED, m_activeSeasonalEvent);
            RewardSequencePopup popup = PopupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.rewardSequenceType = RewardSequenceType.SEASONAL;
            popup.chestType = ChestType.Jeweled;
            // Rewards are rolled here and kept in m_rewardData so OnRewardSequenceDone grants
            // exactly what the popup showed; NPC unlock entries are skipped, and zero rolls are
            // logged and left out.
            m_rewardData = SeasonalEventManager.GetReward();
            popup.ClearRewards();
            foreach (BoosterTouple touple in m_rewardData.boosters) {
                if (touple.booster != BoosterType.NPCUnlock) {
                    int qty = touple.GetRolledQuantity();

                    if (qty > 0)
                        popup.SetBoosterReward(touple.booster, qty);
                    else
                        Debug.LogWarning("Quantity is 0.");
                }
            }

            popup.DoneEvent += OnRewardSequenceDone;
            InitialSeasonalRewardSequenceEventDone = closeCallback;
            PopupService.OpenAndGoToFrontOfQueue(popup);
        }

        /// <summary>
        /// The popup closes first, which fires the caller callback. The rewards are then added to
        /// the inventory and saved before the event data is reset, and the congratulations popup
        /// follows.
        /// </summary>
        private void OnRewardSequenceDone() {
            CloseRewardSequencePopup();
            RewardSystemService.Instance.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.SEASONAL);
            SaveService.Save(true);
            SeasonalEventManager.ResetSeasonalEventData();

			// Seasonal Event is complete so we pop the congratulations popup
			OpenSeasonalEventCompletePopup();
        }

        private void CloseRewardSequencePopup() {
            RewardSequencePopup popup = PopupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.DoneEvent -= OnRewardSequenceDone;

            PopupService.ClosePopup(popup);
			if (InitialSeasonalRewardSequenceEventDone != null) {
				InitialSeasonalRewardSequenceEventDone();
				InitialSeasonalRewardSequenceEventDone = null;
			}
        }

		private void OpenSeasonalEventCompletePopup() {
			SeasonalEventCompletedPopup popup = PopupService.GetPopup<SeasonalEventCompletedPopup>("SeasonalEventCompletedPopup");
			popup.CloseEvent -= HandleCloseSeasonalEventCompletePopup;
			popup.CloseEvent += HandleCloseSeasonalEventCompletePopup;

			PopupService.OpenAndCloseOthers(popup);
		}

		/// <summary>
		/// The caller callback has normally fired already in CloseRewardSequencePopup. Dispatching
		/// and re-running Init redraws the HUD from the reset event data.
		/// </summary>
		private void HandleCloseSeasonalEventCompletePopup()
		{
			SeasonalEventCompletedPopup popup = PopupService.GetPopup<SeasonalEventCompletedPopup>("SeasonalEventCompletedPopup");
			popup.CloseEvent -= HandleCloseSeasonalEventCompletePopup;

			PopupService.ClosePopup(popup);
			if (InitialSeasonalRewardSequenceEventDone != null) {
				InitialSeasonalRewardSequenceEventDone();
				InitialSeasonalRewardSequenceEventDone = null;
			}

			// Resume flow
			DispatchInitCompleteEvent();
			Init();
		}

        /// <summary>
        /// Check to see if the player has completed the seasonal event
        /// Else, pop main seasonal event popup
        /// </summary>
        public void OnClick() {
            // Three outcomes: a completed event opens the reward sequence, an expired one opens
            // the failure popup, and otherwise the event popup opens and the event is saved as
            // seen.
            if (completed) {
                // Pop the award
                OpenRewardSequencePopup();
                
            } else {
                // If HUD tapped and seasonal event failed, push fail popup
                if (ActiveSeasonalEvent.timeRemaining != null
                    && ActiveSeasonalEvent.timeRemaining.Value.TotalSeconds <= 0.0d)
                {
                    PopSeasonalEventFailedPopup();
                } else {
                    // Pop the seasonal event popup
                    m_GlowAndBurstAnim.SetBool("Glow", false);
                    m_GlowAndBurstAnim.SetTrigger("Idle");
                    PopSeasonalEventPopup();
                    // After this, Init takes the full-size idle branch and no longer shows the
                    // intro popup.
                    m_activeSeasonalEvent.playerHasSeen = true;
                    SeasonalEventManager.SetNewSeasonalEventData(m_activeSeasonalEvent, false);
                }
            }
        }

        public void PopSeasonalEventPopup() {

            SeasonalEventPopup popup = PopupService.GetPopup<SeasonalEventPopup>("SeasonalEventPopup");
            popup.CloseEvent -= CloseSeasonalEventPopup;
            popup.CloseEvent += CloseSeasonalEventPopup;

            popup.PayToWin -= OpenPayToWinPopup;
            popup.PayToWin += OpenPayToWinPopup;
            
            popup.movementTarget.position = transform.position;
            popup.movementTarget.localScale = new Vector3(.0001f, .0001f, .0001f);

            popup.Init();

            PopupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// The payingToWin flag decides what happens after closing: a pay-to-win request opens that
        /// popup, and anything else reports done.
        /// </summary>
        private void CloseSeasonalEventPopup() {
            SeasonalEventPopup popup = PopupService.GetPopup<SeasonalEventPopup>("SeasonalEventPopup");
            popup.CloseEvent -= CloseSeasonalEventPopup;
            popup.PayToWin -= OpenPayToWinPopup;

            PopupService.ClosePopup(popup);

            // If it was closed with by Pay to win button, pop Pay to Win Popup
            if (payingToWin) {
                PopPayToWinPopup();
                payingToWin = false;
            } 
            else
            {
                DispatchInitCompleteEvent();
            }
        }

        /// <summary>
        /// Setting the flag before closing makes CloseSeasonalEventPopup route to the pay-to-win
        /// popup.
        /// </summary>
        public void OpenPayToWinPopup() {
            payingToWin = true;
            CloseSeasonalEventPopup();
        }

        public void PopPayToWinPopup() {

            SeasonalEventPayToWinPopup popup = PopupService.GetPopup<SeasonalEventPayToWinPopup>("SeasonalEventPayToWinPopup");
            popup.CloseEvent -= QuitPayToWinPopup;
            popup.CloseEvent += QuitPayToWinPopup;

            popup.WinFill -= OnPayToWinClicked;
            popup.WinFill += OnPayToWinClicked;

            // Pop pay to win
            popup.Init();

            PopupService.OpenAndCloseOthers(popup);
        }

        /// <summary>
        /// Coins are removed only when the balance covers the cost, e.g. 100 coins against a cost
        /// of 120 returns false and removes nothing.
        /// </summary>
        public bool SpendCoins(int count, CoinEffector cause)
        {
            if (SmurfInventory.coinCount >= count)
            {
                SmurfInventory.RemoveCoins(count, cause);
                return true;
            }
            return false;
        }

        /// <summary>
        /// On success, progress jumps to the event's target amount and the event is saved as paid
        /// to win. Init then locks input, and once the meter transition makes CheckIfComplete set
        /// completed, Update opens the rewards. If the player cannot afford it, the pay-to-win
        /// popup stays open and the coin store flow starts.
        /// </summary>
        public void OnPayToWinClicked() {

            if (SpendCoins(m_activeSeasonalEvent.PayToWinCost(), CoinEffector.BUYSEASONALCOMPLETION))
            {
                Sony.Analytics.LevelsChallenge_Event(QuestEffector.PAYWIN, m_activeSeasonalEvent);

                // successful transaction
                m_activeSeasonalEvent.progress = ActiveSeasonalEvent.seasonalEventData.amount;
                m_activeSeasonalEvent.paidToWin = true;
                SeasonalEventManager.SetNewSeasonalEventData(m_activeSeasonalEvent, true);

                // Re-Init the seasonal event so that everything will be dealth with correctly
                ClosePayToWinPopup();
                Init(m_seasonalEventInitCompleteCallback);
            }
            else
            {
                // Try to pop up the coin shop
                Sony.IAM.Request("iam.shop.noCoinsPopup", null, null, null);
                OpenAndSendToFrontCoinShopPopup();
            }
        }

        /// <summary>
        /// Closing the pay-to-win popup without buying returns the player to the event popup.
        /// </summary>
        public void QuitPayToWinPopup() {
            ClosePayToWinPopup();
            PopSeasonalEventPopup();
        }

        /// <summary>
        /// Removes both handlers before closing so a reused popup instance does not call back into
        /// this HUD.
        /// </summary>
        public void ClosePayToWinPopup() {

            SeasonalEventPayToWinPopup popup = PopupService.GetPopup<SeasonalEventPayToWinPopup>("SeasonalEventPayToWinPopup");
            popup.CloseEvent -= QuitPayToWinPopup;
            popup.WinFill -= OnPayToWinClicked;

            PopupService.ClosePopup(popup);
        }

        private void PopSeasonalEventFailedPopup() {

            SeasonalEventFailedPopup popup = PopupService.GetPopup<SeasonalEventFailedPopup>("SeasonalEventFailedPopup");
            popup.CloseEvent -= ClosedSeasonalEventFailedPopup;
            popup.CloseEvent += ClosedSeasonalEventFailedPopup;

            // The popup receives the saved progress before ResetSeasonalEventData clears it a few
            // lines below.
            popup.Init(SaveService.playerData.activeSeasonalEventProgress);

            PopupService.OpenAndCloseOthers(popup);

            SeasonalEventManager.ResetSeasonalEventData();
            Sony.Analytics.LevelsChallenge_Event(QuestEffector.FAIL, m_activeSeasonalEvent);
        }

        /// <summary>
        /// Reports done, then re-runs Init so the HUD reflects the event data reset when the
        /// failure popup opened.
        /// </summary>
        private void ClosedSeasonalEventFailedPopup() {

            SeasonalEventFailedPopup popup = PopupService.GetPopup<SeasonalEventFailedPopup>("SeasonalEventFailedPopup");
            popup.CloseEvent -= ClosedSeasonalEventFailedPopup;

            PopupService.ClosePopup(popup);
            DispatchInitCompleteEvent();
            Init();
        }

        private void OpenAndSendToFrontCoinShopPopup() {
            // Each request builds a new flow controller and replaces the previous one in the
            // field.
            m_coinStoreFlowController = new CoinStoreFlowController(null);
            m_coinStoreFlowController.StartFlow(m_iconDatabase, CoinStorePopupV2.ViewLocation.Normal, null);
        }

        public void CheckIfComplete(float fill) {
            // The result comes only from the event manager, so this method also works as the
            // meter's transition handler.
            completed = SeasonalEventManager.ShouldRewardPlayerIfSeasonalEventComplete();
        }

        /// <summary>
        /// The context menu entry lets the grow animation be triggered from the Inspector.
        /// </summary>
        [ContextMenu("Grow HUD into existance")]
        public void GrowToExist() {
            transform.localScale = Vector3.zero;
            // Bounces from zero to full scale over one second.
            transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutBounce);
        }
    }
}
