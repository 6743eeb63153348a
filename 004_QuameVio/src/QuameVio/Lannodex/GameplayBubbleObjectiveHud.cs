/*
 * Counts the bubbles a pop-bubbles level needs cleared and shows that count in a single objective
 * widget. Setup must run first. It accepts only a SmurfsBubbleShooter and hides the widget for
 * other game modes. Otherwise it subscribes to the shooter's win start and seeds the count from
 * its board. RefreshBubbleQuantity recounts the whole board on demand, and CheckWinState logs an
 * error if a win begins while the shown count is above zero.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class GameplayBubbleObjectiveHud : MonoBehaviour
	{
		[SerializeField]
		private SingleBubbleObjectiveHud m_objectiveHud;
		private bool isShown;
		private SmurfsBubbleShooter lannodexShooter;
		private IBubble[] tempArray;

		public int TotalTrackedBubbles { get; private set; }

		public void Setup(QuameVio.BubbleShooter.BubbleShooter bubbleShooter)
		{
			// Any shooter that is not a SmurfsBubbleShooter, including null, is logged and
			// leaves the HUD untouched and unsubscribed.
			lannodexShooter = bubbleShooter as SmurfsBubbleShooter;
			if (lannodexShooter == null)
			{
				string shooterType = bubbleShooter == null ? "null" : bubbleShooter.GetType().ToString();
				Debug.LogError("LannodexGameplayHud expected to receive a SmurfsBubbleShooter but instead received " + shooterType);
				return;
			}

			if (lannodexShooter.levelData.GameMode != GameMode.PopBubbles.ToString())
			{
				Hide();
				return;
			}

			lannodexShooter.WinEventStart += CheckWinState;
			int totalBubbles = GetTrackedBubbleQuantity(lannodexShooter.Board);
			TotalTrackedBubbles = totalBubbles;
			m_objectiveHud.quantityLeft = totalBubbles;
			Show();
		}

		private void Show()
		{
			isShown = true;
			m_objectiveHud.gameObject.SetActive(true);
		}

		private void Hide()
		{
			isShown = false;
			m_objectiveHud.gameObject.SetActive(false);
		}

		public void RefreshBubbleQuantity()
		{
			// Needs Setup to have received a SmurfsBubbleShooter, because lannodexShooter is
			// dereferenced here without a check.
			m_objectiveHud.quantityLeft = GetTrackedBubbleQuantity(lannodexShooter.Board);
		}

		private int GetTrackedBubbleQuantity(IBoard board)
		{
			int count = 0;
            // The board fills the reused buffer and may hand back a different array. Only the
            // first totalCount entries are current, so with a 64-slot buffer and 40 cells, only
            // indices 0 to 39 are checked.
            int totalCount = board.GetAllCellsNonAlloc(ref tempArray);
            for (int i = 0; i < tempArray.Length && i < totalCount; i++)
            {
                if (IsTrackedBubble(tempArray[i]))
                {
                    count++;
                }
			}
			return count;
		}

		private bool IsTrackedBubble(IBubble bubble)
		{
            // The regular bubbles SmurfsBubbleShooter.IsGameWon needs cleared.
            if (bubble.bubbleType == BubbleType.NormalColored ||
                bubble.bubbleType == BubbleType.EightColorBubble ||
                bubble.bubbleType == BubbleType.HorizontalSwapBubble ||
                bubble.bubbleType == BubbleType.DoubleHitBubble ||
                bubble.bubbleType == BubbleType.FluffballBubble ||
                bubble.bubbleType == BubbleType.FluffBubble ||
                bubble.bubbleType == BubbleType.DuplicatorBubble)
			{
				return true;
			}

			// Ghost bubbles count only while they are invisible.
			GhostBubble ghost = bubble as GhostBubble;
			return ghost != null && ghost.IsInvisible;
		}

        private void CheckWinState()
        {
			if (m_objectiveHud.quantityLeft > 0)
            {
				LogIt.Error(this, "Game won with " + m_objectiveHud.quantityLeft + " remaining. Level " + lannodexShooter.levelIndex);
			}
        }
	}
}
