using System;
using System.Collections.Generic;
using System.IO;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// The level editor's selection tool: a dragged rectangle selects the cells whose centres lie in
	/// it; copy and cut put those cells and their bubbles on the clipboard, which can be rotated and
	/// flipped and is pasted with its first cell under the mouse, replacing the bubbles of the cells
	/// it fills (of all its cells when pasting negative space). Each edit is an undo step.
	/// </summary>
	public class LevelEditorViewModel : BaseViewModel, ILevelEditorBoardViewModel, IRightToolsPanelViewModel
	{
		/// <summary>
		/// Shared by every instance; its arrays are empty.
		/// </summary>
		private static readonly LevelEditorSelection EmptySelection = new LevelEditorSelection(new VectorHex[0], new BubbleTypeBubbleDataPair[0]);

		private readonly LevelEditor m_levelEditor;
		private bool m_selectionToolActive;
		private bool m_pasteNegativeSpace;
		private bool m_rowNumbersActive;
		private Vector2? m_selectionStartWorldPosition;
		private Vector2? m_selectionLastWorldPosition;
		private Vector3 m_currentMouseWorldPosition;
		private LevelEditorSelection m_clipboard = EmptySelection;

		public LevelEditorViewModel(LevelEditor levelEditor)
		{
			m_levelEditor = levelEditor;
		}

		public ILevelEditor LevelEditor { get { return m_levelEditor; } }

		public bool SelectionToolActive { get { return m_selectionToolActive; } }

		public bool PasteNegativeSpace { get { return m_pasteNegativeSpace; } }

		public bool RowNumbersActive { get { return m_rowNumbersActive; } }

		public LevelEditorSelection Clipboard { get { return m_clipboard; } }

		public Vector2? SelectionStartWorldPosition
		{
			get { return m_selectionStartWorldPosition; }
			set { SetProperty(ref m_selectionStartWorldPosition, value, "SelectionStartWorldPosition"); }
		}

		public Vector2? SelectionLastWorldPosition
		{
			get { return m_selectionLastWorldPosition; }
			set { SetProperty(ref m_selectionLastWorldPosition, value, "SelectionLastWorldPosition"); }
		}

		public Vector3 CurrentMouseWorldPosition
		{
			get { return m_currentMouseWorldPosition; }
			set { SetProperty(ref m_currentMouseWorldPosition, value, "CurrentMouseWorldPosition"); }
		}

		public void ToggleSelectionTool()
		{
			// Toggling either way drops any dragged rectangle.
			SelectionStartWorldPosition = null;
			SelectionLastWorldPosition = null;
			SetProperty(ref m_selectionToolActive, !m_selectionToolActive, "SelectionToolActive");
		}

		public void SetPasteNegativeSpace(bool shouldPasteNegativeSpace)
		{
			SetProperty(ref m_pasteNegativeSpace, shouldPasteNegativeSpace, "PasteNegativeSpace");
		}

		public void SetRowNumbersActive(bool rowNumbersActive)
		{
			SetProperty(ref m_rowNumbersActive, rowNumbersActive, "RowNumbersActive");
		}

		public void CopySelection()
		{
			List<VectorHex> cells = GetSelectedCells();
			// The first selected cell becomes VectorHex.Zero in the clipboard. Rotation turns
			// around it and paste puts it under the mouse.
			VectorHex origin = cells.Count > 0 ? cells[0] : VectorHex.Zero;
			List<BubbleTypeBubbleDataPair> bubbleData = new List<BubbleTypeBubbleDataPair>();
			foreach (VectorHex cell in cells)
			{
				List<IBubble> bubbles = board.GetCells(cell);
				if (bubbles == null)
				{
					continue;
				}

				foreach (IBubble bubble in bubbles)
				{
					bubbleData.Add(MovedPair(BubbleTypeBubbleDataPair.FromBubble(bubble), cell - origin));
				}
			}

			SetClipboard(cells.ConvertAll(cell => cell - origin).ToArray(), bubbleData);
		}

		public void CutSelection()
		{
			// Copied first, so the clipboard holds the cells before they are emptied.
			CopySelection();
			foreach (VectorHex cell in GetSelectedCells())
			{
				List<IBubble> bubbles = board.GetCells(cell);
				if (bubbles == null || bubbles.Count == 0)
				{
					continue;
				}

				// Copied so the loop still walks the bubbles that were in the cell after
				// RemoveCells.
				bubbles = new List<IBubble>(bubbles);
				board.RemoveCells(cell);
				foreach (IBubble bubble in bubbles)
				{
					UnityEngine.Object.Destroy(bubble.gameObject);
				}
			}

			// One undo step for the whole cut, taken even when nothing was selected.
			TakeSnapshot();
		}

		public void PasteSelection()
		{
			// An empty clipboard neither changes the board nor takes a snapshot.
			if (m_clipboard.SelectionPositions.Length == 0)
			{
				return;
			}

			VectorHex anchor = board.GetIndexFromWorldPoint(CurrentMouseWorldPosition);
			HashSet<VectorHex> replacedCells = new HashSet<VectorHex>();
			foreach (BubbleTypeBubbleDataPair pair in m_clipboard.BubbleData)
			{
				replacedCells.Add(anchor + GetCell(pair));
			}

			// Without this, selected cells that held no bubble leave the board's bubbles there in
			// place.
			if (m_pasteNegativeSpace)
			{
				foreach (VectorHex cell in m_clipboard.SelectionPositions)
				{
					replacedCells.Add(anchor + cell);
				}
			}

			BoardMemento memento = board.CreateMemento();
			// Old bubbles are cleared from the target cells before the pasted ones are added, so
			// no cell ends up with both.
			memento.Bubbles.RemoveAll(pair => replacedCells.Contains(GetCell(pair)));
			foreach (BubbleTypeBubbleDataPair pair in m_clipboard.BubbleData)
			{
				VectorHex cell = anchor + GetCell(pair);
				// Bubbles landing left of, right of or above the board are dropped. Rows past
				// rowCount are not checked here.
				if (cell.row >= 0 && cell.col >= 0 && cell.col < board.colCount)
				{
					memento.Bubbles.Add(MovedPair(pair, cell));
				}
			}

			// The whole board is reloaded from the edited memento.
			board.LoadMemento(memento, m_levelEditor.bubbleDatabase);
			TakeSnapshot();
		}

		public void Undo()
		{
			IUndo undo = m_levelEditor as IUndo;
			if (undo != null)
			{
				undo.Undo();
			}
		}

		public void Redo()
		{
			IUndo undo = m_levelEditor as IUndo;
			if (undo != null)
			{
				undo.Redo();
			}
		}

		public void RotateSelectionClockwise()
		{
			// The first copied cell stays in place.
			TransformClipboard(cell => cell.RotateAround(VectorHex.Zero, VectorHex.RotateDirection.Clockwise, 1));
		}

		public void RotateSelectionCounterClockwise()
		{
			TransformClipboard(cell => cell.RotateAround(VectorHex.Zero, VectorHex.RotateDirection.CounterClockwise, 1));
		}

		/// <summary>
		/// Mirrors top and bottom: each cell keeps its horizontal place and its row changes sign.
		/// </summary>
		public void FlipSelectionVertically()
		{
			// Applying it twice restores the cell. Axial (q 1, r 2) becomes (3, -2), and both have
			// q + r/2 = 2.
			TransformClipboard(cell => new VectorHex(cell.Q + cell.R, -cell.R, VectorHex.CoordinateSystem.Axial));
		}

		/// <summary>
		/// Mirrors left and right: each cell keeps its row and its horizontal place changes sign.
		/// </summary>
		public void FlipSelectionHorizontally()
		{
			// Applying it twice restores the cell. Axial (q 1, r 2) becomes (-3, 2), so q + r/2
			// goes from 2 to -2.
			TransformClipboard(cell => new VectorHex(-cell.Q - cell.R, cell.R, VectorHex.CoordinateSystem.Axial));
		}

		/// <summary>
		/// Saves a picture of the screen beside the player's data, named after the level.
		/// </summary>
		public void TakeScreenshot()
		{
			string name = string.IsNullOrEmpty(m_levelEditor.fileNameWithoutExt) ? "level" : m_levelEditor.fileNameWithoutExt;
			// The name uses local time to the second.
			ScreenCapture.CaptureScreenshot(Path.Combine(Application.persistentDataPath, name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png"));
		}

		private IBoard board
		{
			get { return m_levelEditor.board; }
		}

		/// <summary>
		/// The board's cells whose centres lie in the dragged rectangle, row by row.
		/// </summary>
		private List<VectorHex> GetSelectedCells()
		{
			List<VectorHex> cells = new List<VectorHex>();
			if (m_selectionStartWorldPosition == null || m_selectionLastWorldPosition == null)
			{
				return cells;
			}

			Vector2 min = Vector2.Min(m_selectionStartWorldPosition.Value, m_selectionLastWorldPosition.Value);
			Vector2 max = Vector2.Max(m_selectionStartWorldPosition.Value, m_selectionLastWorldPosition.Value);
			// Scans row by row, so cells come ordered by row, then column. CopySelection uses the
			// first one as the origin.
			for (int row = 0; row < board.rowCount; row++)
			{
				for (int col = 0; col < board.colCount; col++)
				{
					VectorHex cell = VectorHex.FromColumnRowCoordinates(col, row);
					Vector2 center = board.GetWorldPosition(cell);
					// Bounds are inclusive: a centre on the rectangle's edge is selected.
					if (center.x >= min.x && center.x <= max.x && center.y >= min.y && center.y <= max.y)
					{
						cells.Add(cell);
					}
				}
			}

			return cells;
		}

		private void TransformClipboard(Func<VectorHex, VectorHex> transformCell)
		{
			List<BubbleTypeBubbleDataPair> bubbleData = new List<BubbleTypeBubbleDataPair>();
			foreach (BubbleTypeBubbleDataPair pair in m_clipboard.BubbleData)
			{
				bubbleData.Add(MovedPair(pair, transformCell(GetCell(pair))));
			}

			// Selection cells get the same transform so empty cells pasted as negative space stay
			// aligned with the bubbles.
			SetClipboard(Array.ConvertAll(m_clipboard.SelectionPositions, cell => transformCell(cell)), bubbleData);
		}

		private void SetClipboard(VectorHex[] selectionPositions, List<BubbleTypeBubbleDataPair> bubbleData)
		{
			// A new selection replaces the old one; the clipboard is never edited in place.
			m_clipboard = new LevelEditorSelection(selectionPositions, bubbleData);
			OnPropertyChanged("Clipboard");
		}

		private void TakeSnapshot()
		{
			IUndo undo = m_levelEditor as IUndo;
			if (undo != null)
			{
				undo.TakeSnapshot();
			}
		}

		private static VectorHex GetCell(BubbleTypeBubbleDataPair pair)
		{
			// Both keys must be present, or the dictionary lookup throws. Convert.ToInt32 accepts
			// any boxed numeric type.
			return VectorHex.FromColumnRowCoordinates(Convert.ToInt32(pair.bubbleData["col"]), Convert.ToInt32(pair.bubbleData["row"]));
		}

		/// <summary>
		/// A copy of the pair whose bubble sits in the given cell.
		/// </summary>
		private static BubbleTypeBubbleDataPair MovedPair(BubbleTypeBubbleDataPair pair, VectorHex cell)
		{
			BubbleTypeBubbleDataPair moved = new BubbleTypeBubbleDataPair();
			moved.bubbleType = pair.bubbleType;
			// The dictionary is copied so the source pair keeps its cell. The values themselves
			// are shared.
			moved.bubbleData = new Dictionary<string, object>(pair.bubbleData);
			moved.bubbleData["col"] = cell.col;
			moved.bubbleData["row"] = cell.row;
			return moved;
		}
	}
}
