/*
 * Finds every bubble no longer connected to an anchor and drops it. Execute indexes the board's
 * bubbles in a dictionary keyed by a one-dimensional cell index. It seeds a queue with anchor
 * bubbles and first-row bubbles that are not scheduled to pop, then floods breadth-first through
 * hex neighbours, marking each bubble it reaches as anchored. Each bubble left unanchored and not
 * scheduled to pop has Drop called on it. The dictionary and queue are reused across calls and
 * cleared at the start of each run.
 */
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	public class DropUnanchoredBubblesCommand
	{
		private bool m_currentlyRunning;
		private List<IBubble> m_queue;
		private VectorHex[] m_neighborIndices;
		private Dictionary<int, BubbleAnchor> m_bubbleMatrix;

		private IBoard m_board;
		private BubbleShooter m_bubbleShooter;

		/// <summary>
		/// Bookkeeping for one bubble during a single run: isAddedToQueue keeps a bubble from being
		/// enqueued twice, and isVisited marks it as already processed.
		/// </summary>
		private class BubbleAnchor
		{
			public IBubble bubble;
			public bool isAnchored;
			public bool isVisited;
			public bool isAddedToQueue;

			public BubbleAnchor(IBubble bubble, bool isAnchored = false, bool isVisited = false, bool isAddedToQueue = false)
			{
				this.bubble = bubble;
				this.isAnchored = isAnchored;
				this.isVisited = isVisited;
				this.isAddedToQueue = isAddedToQueue;
			}

			/// <summary>
			/// A neighbour is enqueued only if it is not already queued or visited and is not
			/// dropped, popped or scheduled to pop, so anchoring never spreads through bubbles that
			/// are leaving the board.
			/// </summary>
			public bool ShouldAddToQueue()
			{
				return !isAddedToQueue && !isVisited && !bubble.isDropped && !bubble.isPopped && !bubble.isScheduledToPop;
			}
		}

		public DropUnanchoredBubblesCommand(BubbleShooter bubbleShooter)
		{
			m_currentlyRunning = false;
			m_bubbleShooter = bubbleShooter;
			m_board = bubbleShooter.Board;

			int startSearchLimit = 15;
			m_queue = new List<IBubble>(startSearchLimit);

			int initialDictCapacity = 1300;
			m_bubbleMatrix = new Dictionary<int, BubbleAnchor>(initialDictCapacity);

			m_neighborIndices = new VectorHex[]
			{
				new VectorHex(),
				new VectorHex(),
				new VectorHex(),
				new VectorHex(),
				new VectorHex(),
				new VectorHex()
			};
		}
		
		public void Execute()
		{
			// Ignores a call made while a run is still in progress.
			if (m_currentlyRunning)
			{
				return;
			}

			m_currentlyRunning = true;

			m_queue.Clear();
			m_bubbleMatrix.Clear();

			int numberOfColumns = m_board.colCount;
			int numberOfRows = m_board.rowCount;

			int numberOfCells = m_board.GetCellsNonAlloc(ref BubbleShooter.PreAllocatedBubbleCache);

			// Fill up a dictionary in which we can do arbitrary bubble querying by converting 2D indices int a single int index.
			for (int cellIndex = 0; cellIndex < numberOfCells; ++cellIndex)
			{
				var bubble = BubbleShooter.PreAllocatedBubbleCache[cellIndex];

				if (bubble == null)
				{
					continue;
				}
				
				int bubbleMatrixIndex = BaseGrid<IBubble>.GetOneDimensionalIndex(bubble.col, bubble.row, bubble.layer, numberOfColumns, numberOfRows);
				
				m_bubbleMatrix.Add(bubbleMatrixIndex, new BubbleAnchor(bubble));
				
				if (bubble.isAnchor || bubble.row == m_bubbleShooter.FirstRowIndex)
				{
					if (!bubble.isScheduledToPop)
					{
						m_queue.Add(bubble);
						m_bubbleMatrix[bubbleMatrixIndex].isAddedToQueue = true;
					}
				}
			}

			while (m_queue.Count > 0)
			{
				var bubble = m_queue[0];
				// Taking entries from the front keeps the search breadth-first; RemoveAt(0) shifts
				// the remaining entries down.
				m_queue.RemoveAt(0);

				int bubbleMatrixIndex = BaseGrid<IBubble>.GetOneDimensionalIndex(bubble.col, bubble.row, bubble.layer, numberOfColumns, numberOfRows);
				var bubbleData = m_bubbleMatrix[bubbleMatrixIndex];
				bubbleData.isAnchored = true;
				bubbleData.isVisited = true;
				
				var bubbleHex = VectorHex.FromColumnRowCoordinates(bubble.col, bubble.row);
				VectorHex.GetNeighborsNonAlloc(bubbleHex, m_neighborIndices);

				for (int i = 0; i < m_neighborIndices.Length; i++)
				{
					var neighborIndex = m_neighborIndices[i];

					if (!m_board.IsValidGridPosition(neighborIndex))
					{
						continue;
					}

					int neighborLinearIndex = BaseGrid<IBubble>.GetOneDimensionalIndex(neighborIndex.col, neighborIndex.row, 0, numberOfColumns, numberOfRows);

					if (!m_bubbleMatrix.TryGetValue(neighborLinearIndex, out BubbleAnchor neighborBubbleAnchor))
					{
						continue;
					}
					
					if (!neighborBubbleAnchor.ShouldAddToQueue())
					{
						continue;
					}

					m_queue.Add(neighborBubbleAnchor.bubble);
					neighborBubbleAnchor.isAddedToQueue = true;
				}
			}

			// Drop unanchored bubbles
			foreach (var pair in m_bubbleMatrix)
			{
				var bubbleAnchor = pair.Value;

				// Bubbles scheduled to pop are left to the pop path instead of being dropped here.
				if(bubbleAnchor.isAnchored || bubbleAnchor.bubble.isScheduledToPop)
				{
					continue;
				}

				bubbleAnchor.bubble.Drop();
			}
			
			m_currentlyRunning = false;
		}
	}
}
