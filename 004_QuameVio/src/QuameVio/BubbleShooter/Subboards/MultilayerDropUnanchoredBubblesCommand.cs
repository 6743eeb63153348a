using System.Collections.Generic;

namespace QuameVio.BubbleShooter.Subboards
{
	/// <summary>
	/// Drops every bubble, on any layer, that is not connected to an anchor or to the first row.
	/// Connection runs through neighbouring cells and through the layers of the same cell; bubbles
	/// that are popped, dropped or scheduled to pop carry no connection and are not dropped here.
	/// </summary>
	public class MultilayerDropUnanchoredBubblesCommand
	{
		private readonly BubbleShooter m_bubbleShooter;
		private readonly VectorHex[] m_neighbors = new VectorHex[6];
		private readonly Queue<VectorHex> m_queue = new Queue<VectorHex>();
		private readonly HashSet<VectorHex> m_anchoredCells = new HashSet<VectorHex>();
		private IBubble[] m_cellBubbles = new IBubble[4];
		private bool m_currentlyRunning;

		public MultilayerDropUnanchoredBubblesCommand(BubbleShooter bubbleShooter)
		{
			m_bubbleShooter = bubbleShooter;
		}

		public void Execute()
		{
			// A drop raised during a run calls back into this command; that nested call is ignored.
			if (m_currentlyRunning)
			{
				return;
			}
			m_currentlyRunning = true;

			IBoard board = m_bubbleShooter.Board;
			m_queue.Clear();
			m_anchoredCells.Clear();

			IBubble[] allBubbles = board.cells;
			foreach (IBubble bubble in allBubbles)
			{
				if (IsLive(bubble) && (bubble.isAnchor || bubble.row == m_bubbleShooter.FirstRowIndex) && m_anchoredCells.Add(bubble.Position))
				{
					m_queue.Enqueue(bubble.Position);
				}
			}

			while (m_queue.Count > 0)
			{
				VectorHex.GetNeighborsNonAlloc(m_queue.Dequeue(), m_neighbors);
				foreach (VectorHex neighbor in m_neighbors)
				{
					if (board.IsValidGridPosition(neighbor) && !m_anchoredCells.Contains(neighbor) && HasLiveBubble(board, neighbor))
					{
						m_anchoredCells.Add(neighbor);
						m_queue.Enqueue(neighbor);
					}
				}
			}

			foreach (IBubble bubble in allBubbles)
			{
				if (IsLive(bubble) && !m_anchoredCells.Contains(bubble.Position))
				{
					bubble.Drop();
				}
			}

			m_currentlyRunning = false;
		}

		private bool HasLiveBubble(IBoard board, VectorHex position)
		{
			int count = board.GetCellsNonAlloc(ref m_cellBubbles, position);
			for (int i = 0; i < count; i++)
			{
				if (IsLive(m_cellBubbles[i]))
				{
					return true;
				}
			}
			return false;
		}

		private static bool IsLive(IBubble bubble)
		{
			return bubble != null && !bubble.isPopped && !bubble.isDropped && !bubble.isScheduledToPop;
		}
	}
}
