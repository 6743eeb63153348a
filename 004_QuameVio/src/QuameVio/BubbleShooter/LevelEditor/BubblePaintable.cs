using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Paints bubbles of one type: a click puts a new bubble of bubbleType into the cell in place
	/// of every bubble there.
	/// </summary>
	public class BubblePaintable : BasePaintable
	{
		[SerializeField]
		private int m_bubbleType;

		public int bubbleType { get { return m_bubbleType; } }

		public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
		{
			IBubble bubble = GetBubble(levelEditor);
			if (bubble != null)
			{
				SetCell(levelEditor.board, gridPosition, bubble);
			}
		}

		public IBubble GetBubble(LevelEditor levelEditor)
		{
			return GetBubble(levelEditor, bubbleType);
		}

		/// <summary>
		/// A new bubble of the type for the editor's board; null when the database has no prefab
		/// for it.
		/// </summary>
		public IBubble GetBubble(LevelEditor levelEditor, int type)
		{
			GameObject prefab = levelEditor.bubbleDatabase.GetBubblePrefab(type);
			if (prefab == null)
			{
				return null;
			}

			IBubble bubble = Instantiate(prefab).GetComponent<IBubble>();
			bubble.board = levelEditor.board;
			bubble.bubbleType = type;
			return bubble;
		}

		protected virtual void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
		{
			RemoveBubbles(board, gridPosition);
			bubble.Position = gridPosition;
			board.SetCell(gridPosition, bubble, bubble.layer);
		}

		protected void RemoveBubble(IBoard board, VectorHex gridPosition, int layer)
		{
			IBubble bubble = board.GetCell(gridPosition, layer);
			if (bubble != null)
			{
				board.RemoveCell(gridPosition, layer);
				Destroy(bubble.gameObject);
			}
		}

		protected void RemoveBubbles(IBoard board, VectorHex gridPosition)
		{
			List<IBubble> bubbles = board.GetCells(gridPosition);
			if (bubbles == null || bubbles.Count == 0)
			{
				return;
			}

			bubbles = new List<IBubble>(bubbles);
			board.RemoveCells(gridPosition);
			foreach (IBubble bubble in bubbles)
			{
				Destroy(bubble.gameObject);
			}
		}
	}
}
