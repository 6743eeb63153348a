/*
 * Drives the four in-game booster buttons by relaying their clicks as requests and keeping their
 * counts, lock state and free-ad banners in step with the saved booster inventory. Clicks are
 * subscribed while the component is enabled. Each click is dropped when InputLocker has that
 * booster's input locked; otherwise it is raised through the matching public event. Update copies
 * inventory quantities every frame, a repeating timer toggles the banners, and Setup sets lock
 * state once from the player's progress. Any button field may be unassigned, and each use checks
 * for null.
 */
using UnityEngine;
using System;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class InGameBoosterHud : MonoBehaviour
	{
		/// <summary>
		/// Each button is assigned in the Inspector and exposed read-only.
		/// </summary>
		[SerializeField]
		private BoosterButton m_rainbowBubbleButton;
		public BoosterButton rainbowBubbleButton { get { return m_rainbowBubbleButton; } }
		[SerializeField]
		private BoosterButton m_verticalZapButton;
		public BoosterButton verticalZapButton { get { return m_verticalZapButton; } }
		[SerializeField]
		private BoosterButton m_horizontalZapButton;
		public BoosterButton horizontalZapButton { get { return m_horizontalZapButton; } }
		[SerializeField]
		private BoosterButton m_colorClearButton;
		public BoosterButton colorClearButton { get { return m_colorClearButton; } }

		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

        // For ads in booster buttons
        private void Start()
        {
            // Called by method name, so renaming CheckForFreeBoosterBanners stops it without a
            // compile error. It first runs after one second, then every half second.
            InvokeRepeating("CheckForFreeBoosterBanners", 1f, 0.5f);
        }

        /// <summary>
        /// A banner shows only when the ad placement is ready, the player holds none of that
        /// booster and in-game banners are on. For example, with the placement ready, zero vertical
        /// zaps and two horizontal zaps, only the vertical zap banner shows. If the placement is
        /// not ready, every banner is hidden.
        /// </summary>
        private void CheckForFreeBoosterBanners()
        {
            if (Sony.Advertising.IsPlacementReady(Sony.AdLocation.INGAMEBOOSTER))
            {
                if (m_verticalZapButton != null)
                    m_verticalZapButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.VerticalZap) == 0 && Sony.Advertising.UseInGameBanners);
                if (m_horizontalZapButton != null)
                    m_horizontalZapButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.HorizontalZap) == 0 && Sony.Advertising.UseInGameBanners);
                if (m_rainbowBubbleButton != null)
                    m_rainbowBubbleButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble) == 0 && Sony.Advertising.UseInGameBanners);
                if (m_colorClearButton != null)
                {
                    bool colorClearFreeBanner = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.ColorClear) == 0 && Sony.Advertising.UseInGameBanners;
                    m_colorClearButton.ToggleFreeBanner(colorClearFreeBanner);
                }
            }
            else
            {
                if (m_verticalZapButton != null)
                    m_verticalZapButton.ToggleFreeBanner(false);
                if (m_horizontalZapButton != null)
                    m_horizontalZapButton.ToggleFreeBanner(false);
                if (m_rainbowBubbleButton != null)
                    m_rainbowBubbleButton.ToggleFreeBanner(false);
                if (m_colorClearButton != null)
                    m_colorClearButton.ToggleFreeBanner(false);
            }
        }

		/// <summary>
		/// Null buttons are logged and skipped. OnDisable removes the same handlers, so each
		/// handler is attached once per enable.
		/// </summary>
		private void OnEnable()
		{
			if (m_rainbowBubbleButton == null)
			{
				LogIt.Error("InGameBoosterHud", "null m_rainbowBubbleButton");
			}
			else
			{
			    m_rainbowBubbleButton.Clicked += RequestRainbowBubble;
			}
			if (m_verticalZapButton == null)
			{
				LogIt.Error(this, "null m_verticalZapButton");
			}
			else
			{
			    m_verticalZapButton.Clicked += RequestVerticalZap;
			}
			if (m_horizontalZapButton == null)
			{
				LogIt.Error("InGameBoosterHud", "null m_horizontalZapButton");
			}
			else
			{
			    m_horizontalZapButton.Clicked += RequestHorizontalZap;
			}
			if (m_colorClearButton == null)
			{
				LogIt.Error(this, "null m_colorClearButton");
			}
			else
			{
			    m_colorClearButton.Clicked += RequestColorClear;
			}
		}

		private void OnDisable()
		{
			if (m_rainbowBubbleButton != null)
			{
                m_rainbowBubbleButton.Clicked -= RequestRainbowBubble;
			}
			if (m_verticalZapButton != null)
			{
				m_verticalZapButton.Clicked -= RequestVerticalZap;
			}
			if (m_horizontalZapButton != null)
			{
				m_horizontalZapButton.Clicked -= RequestHorizontalZap;
			}
			if (m_colorClearButton != null)
			{
				m_colorClearButton.Clicked -= RequestColorClear;
			}
		}

		/// <summary>
		/// Each request event starts with an empty delegate, so raising it with no listeners does
		/// not throw.
		/// </summary>
		public event Action RainbowBubbleRequested = delegate { };
		private void RequestRainbowBubble()
		{
			// A locked input drops the click without telling the caller.
			if (InputLocker.IsLocked(InputLocker.Inputs.RAINBOWINGAME))
			{
				return;
			}
			RainbowBubbleRequested();
		}

        public event Action VerticalZapRequested = delegate { };
		private void RequestVerticalZap()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.VERTICALZAPINGAME))
			{
				return;
			}
            VerticalZapRequested();
		}


        public event Action HorizontalZapRequested = delegate { };
		private void RequestHorizontalZap()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.HORIZONTALZAPINGAME))
			{
				return;
			}
            HorizontalZapRequested();
		}


        public event Action ColorClearRequested = delegate { };
		private void RequestColorClear()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.COLORCLEARINGAME))
			{
				return;
			}
			ColorClearRequested();
		}

		public void Finish()
		{
			LogIt.Warn("InGameBoosterHud.Finish() does nothing!");
		}

		public void Begin()
		{
			LogIt.Warn("InGameBoosterHud.Begin() does nothing!");
		}

		void Update()
		{
			// Polling every frame keeps the counts in step with inventory changes made anywhere,
			// without change events. The null check covers a missing save service instance.
			if (SaveService != null)
			{
				if (m_rainbowBubbleButton != null)
				{
					m_rainbowBubbleButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble);
				}
				if (m_verticalZapButton != null)
				{
					m_verticalZapButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.VerticalZap);
				}
				if (m_horizontalZapButton != null)
				{
					m_horizontalZapButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.HorizontalZap);
				}
				if (m_colorClearButton != null)
				{
					m_colorClearButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.ColorClear);
				}
			}
		}
		/// <summary>
		/// Needs m_boosterDatabase assigned and a save service instance, because neither is checked
		/// here. It also marks every present booster inactive.
		/// </summary>
		public void Setup()
		{
			// Lock state is judged against the level after the highest completed one. With
			// highestLevelCompletedIndex 4, level index 5 is passed to BoosterIsLocked.
			int LevelToCalculateBoosterLockState = SaveService.playerData.highestLevelCompletedIndex + 1;
			if (m_rainbowBubbleButton != null)
			{
                m_rainbowBubbleButton.isBoosterActive = false;
                bool LockedState = m_boosterDatabase.BoosterIsLocked(BoosterType.RainbowBubble, LevelToCalculateBoosterLockState);
                m_rainbowBubbleButton.isLocked = LockedState;
                m_rainbowBubbleButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.RainbowBubble);
			}
			if (m_verticalZapButton != null)
			{
                m_verticalZapButton.isBoosterActive = false;
                bool LockedState = m_boosterDatabase.BoosterIsLocked(BoosterType.VerticalZap, LevelToCalculateBoosterLockState);
                m_verticalZapButton.isLocked = LockedState;
                m_verticalZapButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.VerticalZap);
			}
			if (m_horizontalZapButton != null)
			{
                m_horizontalZapButton.isBoosterActive = false;
                bool LockedState = m_boosterDatabase.BoosterIsLocked(BoosterType.HorizontalZap, LevelToCalculateBoosterLockState);
                m_horizontalZapButton.isLocked = LockedState;
                m_horizontalZapButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.HorizontalZap);
			}
			if (m_colorClearButton != null)
			{
                m_colorClearButton.isBoosterActive = false;
                bool LockedState = m_boosterDatabase.BoosterIsLocked(BoosterType.ColorClear, LevelToCalculateBoosterLockState);
                m_colorClearButton.isLocked = LockedState;
                m_colorClearButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.ColorClear);
			}
		}

		/// <summary>
		/// Read afresh on every access, so it follows whatever SmurfsSaveService.Instance holds at
		/// that moment.
		/// </summary>
		public SmurfsSaveService SaveService
		{
			get { return SmurfsSaveService.Instance; }
		}
	}
}
