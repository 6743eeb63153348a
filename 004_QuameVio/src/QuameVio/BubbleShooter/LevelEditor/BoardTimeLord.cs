using System.Collections.Generic;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Undo and redo for the editor's board, over snapshots of the whole board. Undo and Redo load
	/// the snapshot before or after the current one; a new snapshot drops those after the current.
	/// </summary>
	public class BoardTimeLord : IUndo
	{
		private readonly IBoard m_board;
		private readonly IBubbleDatabase m_bubbleDatabase;
		private readonly List<BoardMemento> m_snapshots = new List<BoardMemento>();
		private int m_current = -1;

		public BoardTimeLord(IBoard board, IBubbleDatabase bubbleDatabase)
		{
			m_board = board;
			m_bubbleDatabase = bubbleDatabase;
			Reset();
		}

		/// <summary>
		/// Forgets the history: the board as it is now becomes the only snapshot.
		/// </summary>
		public void Reset()
		{
			m_snapshots.Clear();
			m_current = -1;
			TakeSnapshot();
		}

		public void TakeSnapshot()
		{
			m_snapshots.RemoveRange(m_current + 1, m_snapshots.Count - m_current - 1);
			m_snapshots.Add(m_board.CreateMemento());
			m_current = m_snapshots.Count - 1;
		}

		public void Undo()
		{
			if (m_current > 0)
			{
				m_current--;
				m_board.LoadMemento(m_snapshots[m_current], m_bubbleDatabase);
			}
		}

		public void Redo()
		{
			if (m_current < m_snapshots.Count - 1)
			{
				m_current++;
				m_board.LoadMemento(m_snapshots[m_current], m_bubbleDatabase);
			}
		}
	}
}
