using System.Collections.Generic;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// A copied part of the board: the selected cells and the bubbles in them, whose "col" and
	/// "row" are, like the cells, relative to the selection's first cell.
	/// </summary>
	public class LevelEditorSelection
	{
		public LevelEditorSelection(VectorHex[] selectionPositions, IEnumerable<BubbleTypeBubbleDataPair> bubbleData)
		{
			SelectionPositions = selectionPositions;
			BubbleData = bubbleData;
		}

		public VectorHex[] SelectionPositions { get; private set; }

		public IEnumerable<BubbleTypeBubbleDataPair> BubbleData { get; private set; }
	}
}
