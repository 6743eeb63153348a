/*
 * Drives the three pre-level booster buttons and relays their taps. Button clicks are subscribed
 * only while the component is enabled. They pass through the input locker and come out as request
 * events that listeners handle; the HUD never flips a booster itself. Callers push state in
 * through the properties and UpdateInventoryCount, which reads quantities from the assigned player
 * data and lock rules from the booster database. RememberToggles and ConsumeRememberedToggles save
 * and later restore which boosters were on, and also re-apply buttons forced active through the
 * Enforce methods.
 */
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LevelInfoBoosterHud : MonoBehaviour
    {
        public event Action StarShowerToggleRequested;
        public event Action SuperFillToggleRequested;
        public event Action MoreBubblesRequested;

        #region INSPECTOR

        [SerializeField]
        BoosterDatabase m_boosterDatabase;

        [SerializeField]
        private BoosterButton m_starShowerButton;
        [SerializeField]
        private BoosterButton m_superFillButton;
        [SerializeField]
        private BoosterButton m_moreBubblesButton;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Each toggle and count property passes straight through to its button, so the buttons
        /// hold the only copy of this state.
        /// </summary>
        public bool superFillIsOn
        {
            get { return m_superFillButton.isBoosterActive; }
            set
            {
                m_superFillButton.isBoosterActive = value;
            }
        }

        public bool starShowerIsOn
        {
            get { return m_starShowerButton.isBoosterActive; }
            set
            {
                m_starShowerButton.isBoosterActive = value;
            }
        }

        public bool moreBubblesIsOn
        {
            get { return m_moreBubblesButton.isBoosterActive; }
            set
            {
                m_moreBubblesButton.isBoosterActive = value;
            }
        }

        public int starShowerInvCount
        {
            get { return m_starShowerButton.quantity; }
            set
            {
                m_starShowerButton.quantity = value;
            }
        }

        public int superFillInvCount
        {
            get { return m_superFillButton.quantity; }
            set
            {
                m_superFillButton.quantity = value;
            }
        }

        public int moreBubblesInvCount
        {
            get { return m_moreBubblesButton.quantity; }
            set
            {
                m_moreBubblesButton.quantity = value;
            }
        }

        /// <summary>
        /// Must be assigned before UpdateInventoryCount does anything; while it is null that method
        /// returns without touching the buttons.
        /// </summary>
        public SmurfsPlayerData playerData { get; set; }

        #endregion

        #region PUBLIC

        /// <summary>
        /// Forces the button active now and records the flag, so ConsumeRememberedToggles forces it
        /// again on every call until ResetEnforcement clears it.
        /// </summary>
        public void EnforceActiveStarShower()
        {
            m_enforceStarShowerButton = true;
            m_starShowerButton.EnforceActive();
        }

        public void EnforceActiveSuperFill()
        {
            m_enforceSuperFillButton = true;
            m_superFillButton.EnforceActive();
        }

        public void EnforceActiveMoreBubbles()
        {
            m_enforceMoreBubblesButton = true;
            m_moreBubblesButton.EnforceActive();
        }

        /// <summary>
        /// Clears only the flags; buttons already forced active are not changed here, they simply
        /// stop being re-forced by ConsumeRememberedToggles.
        /// </summary>
        public void ResetEnforcement()
        {
            m_enforceStarShowerButton = false;
            m_enforceSuperFillButton = false;
            m_enforceMoreBubblesButton = false;
        }

        #endregion

        #region MONOBEHAVIOUR

        /// <summary>
        /// Subscriptions are added on enable and removed on disable in matching pairs, so a
        /// disabled HUD reports no taps and re-enabling does not subscribe twice.
        /// </summary>
        void OnEnable()
        {
            m_starShowerButton.Clicked += HandleStarShowerTapped;
            m_superFillButton.Clicked += HandleSuperFillTapped;
            m_moreBubblesButton.Clicked += HandleMoreBubblesTapped;
        }

        void OnDisable()
        {
            m_starShowerButton.Clicked -= HandleStarShowerTapped;
            m_superFillButton.Clicked -= HandleSuperFillTapped;
            m_moreBubblesButton.Clicked -= HandleMoreBubblesTapped;
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Taps are dropped while the matching pre-game input is locked; otherwise the event is
        /// raised and its subscribers decide what to toggle, so with no subscribers a tap does
        /// nothing.
        /// </summary>
        void HandleStarShowerTapped()
        {
            if (BubbleShooter.InputLocker.IsLocked(BubbleShooter.InputLocker.Inputs.STARSHOWERPREGAME))
            {
                return;
            }
            if (StarShowerToggleRequested != null)
            {
                StarShowerToggleRequested();
            }
        }

        void HandleSuperFillTapped()
        {
            if (BubbleShooter.InputLocker.IsLocked(BubbleShooter.InputLocker.Inputs.SUPERFILLPREGAME))
            {
                return;
            }
            if (SuperFillToggleRequested != null)
            {
                SuperFillToggleRequested();
            }
        }

        void HandleMoreBubblesTapped()
        {
            if(BubbleShooter.InputLocker.IsLocked(BubbleShooter.InputLocker.Inputs.MOREBUBBLESPREGAME))
            {
                return;
            }
            if (MoreBubblesRequested != null)
            {
                MoreBubblesRequested();
            }
        }

        /// <summary>
        /// Reads the singleton on every access rather than holding a reference.
        /// </summary>
        public SmurfsSaveService SaveService
        {
            get { return SmurfsSaveService.Instance; }
        }

        /// <summary>
        /// Refreshes counts, then lock state, then free-ad banners. Counts come from the playerData
        /// property, while the banner checks read quantities through the save service singleton.
        /// </summary>
        internal void UpdateInventoryCount()
        {
            if (playerData == null)
            {
                return;
            }

            moreBubblesInvCount = playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles);
            superFillInvCount = playerData.boosterInventory.GetQuantity(BoosterType.SuperFill);
            starShowerInvCount = playerData.boosterInventory.GetQuantity(BoosterType.StarShower);

            // Locks are judged against the next level to play: with highestLevelCompletedIndex 4
            // the value is 5. On mini-map levels 9999 is passed instead.
            int levelNumber = playerData.highestLevelCompletedIndex + 1;

            if (BubbleShooter.BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false))
            {
                levelNumber = 9999;
            }

            // Each button gets its locked flag for the computed level and the level required to
            // unlock it, both looked up per booster type.
            bool locked = m_boosterDatabase.BoosterIsLocked(BoosterType.MoreBubbles, levelNumber);
            m_moreBubblesButton.isLocked = locked;
            m_moreBubblesButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.MoreBubbles);
            locked = m_boosterDatabase.BoosterIsLocked(BoosterType.SuperFill, levelNumber);
            m_superFillButton.isLocked = locked;
            m_superFillButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.SuperFill);
            locked = m_boosterDatabase.BoosterIsLocked(BoosterType.StarShower, levelNumber);
            m_starShowerButton.isLocked = locked;
            m_starShowerButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.StarShower);

            // A booster shows the free banner only when the pre-level ad placement is ready, the
            // rewarded-ad constant equals 1, and that booster's quantity is zero; otherwise every
            // banner is hidden.
            if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.PRELEVELBOOSTER) && GameConstants.GetInt("PRELEVEL_REWARDED_AD_TOGGLE") == 1)
            {
                m_starShowerButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower) == 0);
                m_superFillButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill) == 0);
                m_moreBubblesButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles) == 0);
            }
            else
            {
                m_starShowerButton.ToggleFreeBanner(false);
                m_superFillButton.ToggleFreeBanner(false);
                m_moreBubblesButton.ToggleFreeBanner(false);
            }
        }

        /// <summary>
        /// Snapshot of the three toggles, applied later by ConsumeRememberedToggles.
        /// </summary>
        public void RememberToggles()
        {
            m_rememberStarShower = starShowerIsOn;
            m_rememberMoreBubbles = moreBubblesIsOn;
            m_rememberSuperFill = superFillIsOn;
        }

        /// <summary>
        /// Restores only toggles remembered as on, turning each on and clearing its memory so a
        /// second call changes nothing; boosters remembered as off are left as they currently are,
        /// never switched off. Enforced buttons are re-forced on every call.
        /// </summary>
        public void ConsumeRememberedToggles()
        {
            if (m_rememberStarShower)
            {
                m_rememberStarShower = false;
                starShowerIsOn = true;
            }
            if (m_rememberMoreBubbles)
            {
                m_rememberMoreBubbles = false;
                moreBubblesIsOn = true;
            }
            if (m_rememberSuperFill)
            {
                m_rememberSuperFill = false;
                superFillIsOn = true;
            }
            if (m_enforceStarShowerButton)
            {
                m_starShowerButton.EnforceActive();
            }
            if (m_enforceSuperFillButton)
            {
                m_superFillButton.EnforceActive();
            }
            if (m_enforceMoreBubblesButton)
            {
                m_moreBubblesButton.EnforceActive();
            }
        }

        /// <summary>
        /// Set by RememberToggles and cleared one by one as ConsumeRememberedToggles applies them.
        /// </summary>
        private bool m_rememberSuperFill;
        private bool m_rememberStarShower;
        private bool m_rememberMoreBubbles;

        /// <summary>
        /// Stay set from the Enforce methods until ResetEnforcement.
        /// </summary>
        private bool m_enforceStarShowerButton;
        private bool m_enforceSuperFillButton;
        private bool m_enforceMoreBubblesButton;

        #endregion

    }
}
