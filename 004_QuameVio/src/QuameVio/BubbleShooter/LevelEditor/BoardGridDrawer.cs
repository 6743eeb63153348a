using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// Marks every cell of the editor's board with a copy of the cell marker, redrawn whenever the
	/// board changes size.
	/// </summary>
	public class BoardGridDrawer : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_cellMarkerPrefab;

		public IBoard board { get; set; }

		public void Init()
		{
			board.BoardSizeChanged -= HandleBoardSizeChanged;
			board.BoardSizeChanged += HandleBoardSizeChanged;
			Redraw();
		}

		private void OnDestroy()
		{
			if (board != null)
			{
				board.BoardSizeChanged -= HandleBoardSizeChanged;
			}
		}

		private void HandleBoardSizeChanged(int colCount, int rowCount)
		{
			Redraw();
		}

		private void Redraw()
		{
			foreach (Transform marker in transform)
			{
				Destroy(marker.gameObject);
			}

			for (int row = 0; row < board.rowCount; row++)
			{
				for (int col = 0; col < board.colCount; col++)
				{
					GameObject marker = Instantiate(m_cellMarkerPrefab, transform, false);
					marker.transform.position = board.GetWorldPosition(VectorHex.FromColumnRowCoordinates(col, row));
				}
			}
		}
	}
}
