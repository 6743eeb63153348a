using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Layered grid of cells. T must be an IGridCell, so each cell can report its col, row and
	/// layer.
	/// </summary>
	public interface IGrid<T> where T : IGridCell
	{
		T[] cells { get; }

		int rowCount { get; }

		int colCount { get; }

		int firstOccupiedRow { get; }
		int lastOccupiedRow { get; }

		/// <summary>
		/// Every single-cell overload defaults layer to 0.
		/// </summary>
		void SetCell(int col, int row, T cell, int layer = 0);

		void SetCell(VectorHex gridPosition, T cell, int layer = 0);

		T GetCell(int col, int row, int layer = 0);

		T GetCell(VectorHex gridPosition, int layer = 0);

		/// <summary>
		/// By position, this returns the cells across layers; the other overload returns one layer.
		/// </summary>
		List<T> GetCells(VectorHex gridPosition);

		List<T> GetCells(int layer = 0);

		void RemoveCell(int col, int row, int layer = 0);

		void RemoveCell(VectorHex gridPosition, int layer = 0);

		void RemoveCells(int col, int row);

		void RemoveCells(VectorHex gridPosition);

		void Resize(int newColCount, int newRowCount);

		/// <summary>
		/// Counterpart of RemoveRows; see the note there on how rows shift.
		/// </summary>
		void InsertRows(int rowIndex, int noOfRowsToAdd);
		/// <summary>
		/// Removes rows from the board starting at rowIndex and removes
		/// noOfRowToRemove rows. This will shift up any rows above rowIndex.
		/// </summary>
		/// <param name="rowIndex"></param>
		/// <param name="noOfRowsToRemove"></param>
		void RemoveRows(int rowIndex, int noOfRowsToRemove);

		void Clear();

		int GetSize();
	}
}
