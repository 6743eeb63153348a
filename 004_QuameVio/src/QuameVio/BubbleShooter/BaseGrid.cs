/*
 * Stores cells of type T in layers; each layer is a sorted map from a flattened index (col + row *
 * colCount) to a cell, and each cell's own col and row are kept in step with its slot. SetCell
 * grows the grid when a position lies beyond the current size. Resize, InsertRows and RemoveRows
 * drop cells that fall out of range, shift rows and rebuild every layer's keys. Cached first and
 * last occupied rows are refreshed as cells come and go, and the row getters check a fresh scan
 * against them. Awake must run first, since it creates the layer dictionary.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace QuameVio.BubbleShooter
{
    public class BaseGrid<T> : MonoBehaviour, IGrid<T>
        where T : class, IGridCell
    {
        /// <summary>
        /// Grid structure for grids that contain multiple layers of cells.
        /// The first key is the grid's layer.
        /// The second key(int) is the one dimensional index of the grid (calculated with col + row * rowCount);
        /// The Item(T) is one cell (remember, 1 cell of multilayer grid can be on more column/row).
        /// </summary>
        protected Dictionary<int, SortedList<int, T>> m_grids;

        /// <summary>
        /// Serialized so the starting size can be set in the inspector; SetCell, Resize, InsertRows
        /// and RemoveRows change it at runtime through rowCount and colCount.
        /// </summary>
        [SerializeField]
        private int m_rowCount = 10;

        [SerializeField]
        private int m_colCount = 11;

        /// <summary>
        /// Cached lowest and highest row holding a cell in any layer, or -1 when the grid is empty;
        /// Awake sets both to -1 and UpdateFirstAndLastOccupiedRows recomputes them from the keys.
        /// </summary>
        private int m_firstOccupiedRow;
        private int m_lastOccupiedRow;

        /// <summary>
        /// Returns all cells in one simple array
        /// </summary>
        public T[] cells
        {
            // Builds a fresh array on every read by first summing the layer counts, then copying
            // each layer's values behind the previous one; within a layer the cells come in index
            // order (row by row, then column).
            get
            {
                // Before Awake has run the dictionary does not exist yet, so this logs an error
                // and returns an empty array instead of throwing.
                if (m_grids == null)
                {
                    Debug.LogError("Missing m_grids!");
                    return new T[0];
                }

                int size = 0;
                foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
                {
                    size += gridKvp.Value.Count;
                }

                T[] result = new T[size];
                int startIndex = 0;

                foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
                {
                    gridKvp.Value.Values.CopyTo(result, startIndex);
                    startIndex += gridKvp.Value.Values.Count;
                }

                return result;
            }
        }

        /// <summary>
        /// Places a cell, growing the grid first if needed. For example, on an 11 by 10 grid,
        /// SetCell(12, 4) calls Resize(13, 10), which rekeys the existing cells to the new width
        /// before the new index is computed.
        /// </summary>
        public virtual void SetCell(int col, int row, T cell, int layer = 0)
        {
            #region Resizing

            if (col >= colCount || row >= rowCount)
            {
                //We have to add a row/column at the end, so we have to increase the entire grid.
                int newSizeCol = col < colCount ? colCount : col + 1;
                int newSizeRow = row < rowCount ? rowCount : row + 1;

                Resize(newSizeCol, newSizeRow);
            }

            #endregion

            // Any cell already in this slot on this layer is removed through RemoveCell, so the
            // cached occupied rows are updated if that slot sat on the first or last occupied row.
            var oldCell = this.GetCell(col, row, layer);

            if (oldCell != null)
            {
                this.RemoveCell(col, row, layer);
            }

            int oneDimensionalIndex = this.GetOneDimensionalIndex(col, row);

            // Layers are created lazily the first time a cell is set on them, so layer numbers
            // need not be contiguous.
            if (!m_grids.ContainsKey(layer))
            {
                m_grids.Add(layer, new SortedList<int, T>());
            }

            if (m_grids[layer].ContainsKey(oneDimensionalIndex))
            {
                m_grids[layer][oneDimensionalIndex] = cell;
            }
            else
            {
                m_grids[layer].Add(oneDimensionalIndex, cell);
            }

            // Writing col and row back onto the cell matters because Resize, InsertRows and
            // RemoveRows rebuild keys from the cell's own col and row, not from its old key.
            cell.col = col;
            cell.row = row;

            // A value of -1 means no row was occupied, so the first cell placed sets both bounds
            // to its row; otherwise the bounds only widen.
            m_firstOccupiedRow = m_firstOccupiedRow != -1 ? System.Math.Min(m_firstOccupiedRow, row) : row;
            m_lastOccupiedRow = m_lastOccupiedRow != -1 ? System.Math.Max(m_lastOccupiedRow, row) : row;
        }

        public void SetCell(VectorHex gridPosition, T cell, int layer = 0)
        {
            VectorHex cachedPos = cell.Position;
            SetCell(gridPosition.col, gridPosition.row, cell, layer);
        }

        /// <summary>
        /// Returns null for a position outside the current size, for a layer that was never
        /// created, or for an empty slot.
        /// </summary>
        public virtual T GetCell(int col, int row, int layer = 0)
        {
            if ((col < 0) || (row < 0) || (col >= colCount) || (row >= rowCount))
            {
                return null;
            }

            int oneDimensionalIndex = this.GetOneDimensionalIndex(col, row);

            if (m_grids.TryGetValue(layer, out SortedList<int, T> cells))
            {
                if (cells.TryGetValue(oneDimensionalIndex, out T cell))
                {
                    return cell;
                }
            }

            return null;
        }

        public virtual T GetCell(VectorHex gridPosition, int layer = 0)
        {
            return GetCell(gridPosition.col, gridPosition.row, layer);
        }

        /// <summary>
        /// Counts how many layers hold a cell at this position, replaces the array if it is too
        /// short, then fills it from index 0 in the order the layers are enumerated. The return
        /// value is the number of valid entries; slots past it keep their old contents.
        /// </summary>
        public virtual int GetCellsNonAlloc(ref T[] preAllocatedArray, int col, int row)
        {
            if (row < 0 || col < 0 || col >= colCount)
            {
                return 0;
            }

            int size = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                SortedList<int, T> layerCells = gridKvp.Value;
                int oneDimensionalIndex = this.GetOneDimensionalIndex(col, row);
                if (layerCells.ContainsKey(oneDimensionalIndex))
                {
                    size++;
                }
            }

            if (preAllocatedArray.Length < size)
            {
                preAllocatedArray = new T[size];
                Debug.LogWarning("To prevent resizing, make sure the preallocated size is big enough.");
            }


            int idx = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                SortedList<int, T> layerCells = gridKvp.Value;
                int oneDimensionalIndex = this.GetOneDimensionalIndex(col, row);
                if (layerCells.ContainsKey(oneDimensionalIndex))
                {
                    preAllocatedArray[idx] = layerCells[oneDimensionalIndex];
                    idx++;
                }
            }
            return size;
        }

        /// <summary>
        /// Unlike the array variant, this checks all four bounds and returns null when the position
        /// is outside the grid. It returns an empty list when no layer holds a cell there.
        /// </summary>
        public virtual List<T> GetCells(VectorHex gridPosition)
        {
            if (gridPosition.row < 0 || gridPosition.col < 0 ||
                gridPosition.col >= colCount || gridPosition.row >= rowCount)
            {
                return null;
            }

            List<T> cells = new List<T>();
            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                SortedList<int, T> layerCells = gridKvp.Value;
                int oneDimensionalIndex = this.GetOneDimensionalIndex(gridPosition.col, gridPosition.row);
                if (layerCells.ContainsKey(oneDimensionalIndex))
                {
                    cells.Add(layerCells[oneDimensionalIndex]);
                }
            }

            return cells;
        }

        public virtual int GetCellsNonAlloc(ref T[] preAllocatedArray, VectorHex gridPosition)
        {
            return this.GetCellsNonAlloc(ref preAllocatedArray, gridPosition.col, gridPosition.row);
        }

        /// <summary>
        /// Returns a new list of the layer's cells in index order, or an empty list if the layer
        /// does not exist.
        /// </summary>
        public virtual List<T> GetCells(int layer = 0)
        {
            int setCount = (m_grids.ContainsKey(layer)) ? m_grids[layer].Count : 0;
            List<T> cells = new List<T>(setCount);
            if (setCount != 0)
            {

                cells = new List<T>(m_grids[layer].Values);
            }
            return cells;
        }

        /// <summary>
        /// An empty or missing layer returns 0 and leaves the array untouched. Otherwise the array
        /// is replaced if it is shorter than the layer's count, and the cells are copied from index
        /// 0 in index order.
        /// </summary>
        public virtual int GetCellsNonAlloc(ref T[] preAllocatedArray, int layer = 0)
        {
            int officialSize = (m_grids.ContainsKey(layer)) ? m_grids[layer].Count : 0;
            if (officialSize == 0)
            {
                return officialSize;
            }

            if (preAllocatedArray.Length < m_grids[layer].Values.Count)
            {
                preAllocatedArray = new T[m_grids[layer].Values.Count];
                LogIt.Warn("To prevent resizing, make sure the preallocated size is big enough.");
            }

            m_grids[layer].Values.CopyTo(preAllocatedArray, 0);
            
            return officialSize;
        }

        /// <summary>
        /// Copies every layer back to back, in the same order as the cells property. A null array
        /// is handled by allocating one of the exact size.
        /// </summary>
        public virtual int GetAllCellsNonAlloc(ref T[] preAllocatedArray)
        {
            int size = 0;

            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                size += gridKvp.Value.Values.Count;
            }

            if (preAllocatedArray == null || preAllocatedArray.Length < size)
            {
                preAllocatedArray = new T[size];
                LogIt.Warn("To prevent resizing, make sure the preallocated size is big enough.");
            }

            int startIndex = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                gridKvp.Value.Values.CopyTo(preAllocatedArray, startIndex);
                startIndex += gridKvp.Value.Values.Count;
            }

            return size;
        }

        /// <summary>
        /// The cached bounds are only recomputed when the removed cell sat on the first or last
        /// occupied row, since a removal in between cannot change either bound.
        /// </summary>
        public virtual void RemoveCell(int col, int row, int layer = 0)
        {
            int oneDimensionalIndex = this.GetOneDimensionalIndex(col, row);

            if (m_grids.TryGetValue(layer, out SortedList<int, T> list))
            {
                if (list.ContainsKey(oneDimensionalIndex))
                {
                    list.Remove(oneDimensionalIndex);

                    if ((row == m_firstOccupiedRow) ||
                        (row == m_lastOccupiedRow))
                    {
                        this.UpdateFirstAndLastOccupiedRows();
                    }
                }
            }
        }

        public virtual void RemoveCell(VectorHex gridPosition, int layer = 0)
        {
            RemoveCell(gridPosition.col, gridPosition.row, layer);
        }

        /// <summary>
        /// Clears one position on every layer that holds it. Only the per-layer lists change, so
        /// enumerating the outer dictionary while removing stays valid.
        /// </summary>
        public virtual void RemoveCells(int col, int row)
        {
            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                int i = gridKvp.Key;

                if (m_grids[i].ContainsKey(this.GetOneDimensionalIndex(col, row)))
                {
                    this.RemoveCell(col, row, i);
                }
            }
        }

        public virtual void RemoveCells(VectorHex gridPosition)
        {
            this.RemoveCells(gridPosition.col, gridPosition.row);
        }

        /// <summary>
        /// Refreshes the cached bounds first, so calling Resize with the current size still updates
        /// them; InsertRows and RemoveRows rely on this.
        /// </summary>
        public virtual void Resize(int newColCount, int newRowCount)
        {
            UpdateFirstAndLastOccupiedRows();

            if (newRowCount == rowCount && newColCount == colCount) return;

            //Remove cells if the size is smaller
            if (colCount > newColCount)
            {
                // Cells in columns at or beyond the new width are removed, and so are rows at or
                // beyond the new height. These loops use the old counts, so they still reach every
                // cell being dropped.
                for (int col = colCount - 1; col >= newColCount; col--)
                {
                    for (int row = 0; row < rowCount; row++)
                    {
                        this.RemoveCells(col, row);
                    }
                }
            }

            if (rowCount > newRowCount)
            {
                for (int row = rowCount - 1; row >= newRowCount; row--)
                {
                    for (int col = 0; col < colCount; col++)
                    {
                        this.RemoveCells(col, row);
                    }
                }
            }

            //Move cells in case of oneDimensional change
            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                int gridKey = gridKvp.Key;
                SortedList<int, T> grid = gridKvp.Value;

                // New keys go into a separate list first, because rewriting the SortedList while
                // enumerating it would break the enumeration.
                var oldGrid = new SortedList<int, T>();
                foreach (var scriptablesKvp in grid)
                {
                    var cell = scriptablesKvp.Value;
                    var newOneDimensionalIndex = GetOneDimensionalIndex(cell.col, cell.row, newColCount);

                    oldGrid.Add(newOneDimensionalIndex, cell);
                }

                grid.Clear();
                foreach (KeyValuePair<int, T> scriptablesKvp in oldGrid)
                {
                    grid.Add(scriptablesKvp.Key, scriptablesKvp.Value);
                }
            }

            // The counts change only after rekeying, since GetOneDimensionalIndex(col, row) reads
            // colCount and would otherwise mix the old and new widths.
            colCount = newColCount;
            rowCount = newRowCount;
        }

        /// <summary>
        /// Shifts every cell at or below rowIndex down by noOfRowsToAdd on all layers and rekeys it
        /// with the unchanged width. For example, inserting 2 rows at 3 with 11 columns moves the
        /// cell at col 1, row 4 from key 45 to row 6, key 67.
        /// </summary>
        public virtual void InsertRows(int rowIndex, int noOfRowsToAdd)
        {
            if (rowIndex < 0)
            {
                throw new System.IndexOutOfRangeException("Index of out range.");
            }

            int newColCount = colCount;
            int newRowCount = rowCount + noOfRowsToAdd;

            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                int gridKey = gridKvp.Key;
                SortedList<int, T> grid = gridKvp.Value;

                var oldGrid = new SortedList<int, T>();
                foreach (var scriptablesKvp in grid)
                {
                    var cell = (IGridCell)scriptablesKvp.Value;
                    if (cell.row >= rowIndex)
                    {
                        cell.row += noOfRowsToAdd;
                    }

                    var newOneDimensionalIndex = GetOneDimensionalIndex(cell.col, cell.row, newColCount);

                    oldGrid.Add(newOneDimensionalIndex, (T)cell);
                }

                grid.Clear();
                foreach (KeyValuePair<int, T> scriptablesKvp in oldGrid)
                {
                    grid.Add(scriptablesKvp.Key, scriptablesKvp.Value);
                }
            }

            rowCount = newRowCount;

            // The size already matches here, so Resize only refreshes the cached occupied rows
            // before returning early.
            this.Resize(colCount, rowCount);
        }

        /// <summary>
        /// Deletes the band of rows from rowIndex to rowIndex + noOfRowsToRemove - 1 on each layer,
        /// then moves later rows up and rekeys them. The band must lie inside the current row
        /// count, or an exception is thrown.
        /// </summary>
        public virtual void RemoveRows(int rowIndex, int noOfRowsToRemove)
        {
            if (rowIndex < 0)
            {
                throw new System.IndexOutOfRangeException("Index of out range.");
            }

            if (rowIndex + noOfRowsToRemove > rowCount)
            {
                throw new System.IndexOutOfRangeException("Index of out range. rowIndex: " + rowIndex +
                                                           " noOfRowsToRemove: " + noOfRowsToRemove + " rowCount: " +
                                                           rowCount);
            }

            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                int gridKey = gridKvp.Key;
                SortedList<int, T> grid = gridKvp.Value;

                // The cells in the band are collected first and removed afterwards, because
                // removing from the SortedList while enumerating it would throw.
                var cellsToRemove = new List<IGridCell>();

                foreach (var gridKvp2 in grid)
                {
                    var cell = (IGridCell)gridKvp2.Value;
                    if (cell.row >= rowIndex && cell.row < rowIndex + noOfRowsToRemove) cellsToRemove.Add(cell);
                }

                foreach (var cell in cellsToRemove)
                {
                    // Only the layer being enumerated is cleared; other layers handle their own
                    // cells.
                    RemoveCell(cell.col, cell.row, gridKey);
                }

                // This local copy of the current width is used for rekeying. Only rows move here,
                // so the width is the same before and after.
                int colCount = this.colCount;
                {
                    var oldGrid = new SortedList<int, T>();
                    foreach (KeyValuePair<int, T> gridKvp2 in grid)
                    {
                        var cell = (IGridCell)gridKvp2.Value;
                        // For example, removing 2 rows at 3 with 11 columns moves the cell at col
                        // 1, row 6 from key 67 to row 4, key 45.
                        if (cell.row >= rowIndex + noOfRowsToRemove)
                        {
                            cell.row -= noOfRowsToRemove;
                        }

                        var newOneDimensionalIndex =
                            GetOneDimensionalIndex(cell.col, cell.row, colCount);
                        oldGrid.Add(newOneDimensionalIndex, (T)cell);
                    }

                    grid.Clear();
                    foreach (KeyValuePair<int, T> gridKvp3 in oldGrid)
                    {
                        grid.Add(gridKvp3.Key, gridKvp3.Value);
                    }
                }
            }

            rowCount -= noOfRowsToRemove;

            // As in InsertRows, this call only refreshes the cached bounds, since the counts were
            // already updated.
            this.Resize(colCount, rowCount);
        }

        /// <summary>
        /// Empties every position on every layer through RemoveCells. The layer lists themselves
        /// stay in the dictionary, now empty.
        /// </summary>
        public virtual void Clear()
        {
            for (int i = 0; i < colCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    this.RemoveCells(i, j);
                }
            }
        }

        /// <summary>
        /// Total cell count summed over all layers.
        /// </summary>
        public virtual int GetSize()
        {
            int size = 0;
            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                size += gridKvp.Value.Count;
            }

            return size;
        }

        /// <summary>
        /// Returns -1 when the grid is empty. Otherwise it takes each layer's first non-null entry;
        /// the lowest key in a layer is also its lowest row, because col is always below colCount.
        /// The lowest of these rows is compared with the cached m_firstOccupiedRow, and when they
        /// differ the error is logged and the cached value is returned.
        /// </summary>
        public int firstOccupiedRow
        {
            get
            {
                if (this.GetSize() <= 0)
                {
                    return -1;
                }

                int lowestRow = int.MaxValue;
                foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
                {
                    SortedList<int, T> layerCells = gridKvp.Value;
                    IGridCell layerLowestCell = null;
                    foreach (var gridCell in layerCells)
                    {
                        layerLowestCell = gridCell.Value;
                        if (layerLowestCell == null) continue;
                        break;
                    }

                    if (layerLowestCell != null && layerLowestCell.row < lowestRow)
                    {
                        lowestRow = layerLowestCell.row;
                    }
                }

                if (lowestRow == int.MaxValue)
                {
                    Debug.LogError("Unable to find lowestRow.");
                }

                if (lowestRow != m_firstOccupiedRow)
                {
                    LogIt.Error(this,
                        "Smurfs code and WoF code have different results!");
                    return m_firstOccupiedRow;
                }

                return lowestRow;
            }
        }

        /// <summary>
        /// Mirrors firstOccupiedRow: it walks each layer to its last entry, which holds that
        /// layer's highest key and so its highest row. It compares the result with
        /// m_lastOccupiedRow and returns the cached value when they differ.
        /// </summary>
        public int lastOccupiedRow
        {
            get
            {
                if (this.GetSize() <= 0)
                {
                    return -1;
                }

                int highestRow = int.MinValue;
                foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
                {
                    IGridCell layerHighestCell = null;
                    SortedList<int, T> layerCells = gridKvp.Value;
                    foreach (var gridCell in layerCells)
                    {
                        layerHighestCell = gridCell.Value;
                    }

                    if (layerHighestCell != null && layerHighestCell.row > highestRow)
                    {
                        highestRow = layerHighestCell.row;
                    }
                }

                if (highestRow == int.MinValue)
                {
                    Debug.LogError("Unable to find highestRow!");
                }

                if (highestRow != m_lastOccupiedRow)
                {
                    LogIt.Error(this,
                        "Smurfs and WoF have different values for lastOccupiedRow.");
                    return m_lastOccupiedRow;
                }

                return highestRow;
            }
        }

        public int rowCount
        {
            get { return m_rowCount; }
            protected set { m_rowCount = value; }
        }

        public int colCount
        {
            get { return m_colCount; }
            protected set { m_colCount = value; }
        }

        /// <summary>
        /// Creates the layer dictionary and marks both cached bounds as empty; methods that read
        /// m_grids need this to have run first.
        /// </summary>
        protected virtual void Awake()
        {
            m_grids = new Dictionary<int, SortedList<int, T>>();

            m_firstOccupiedRow = -1;
            m_lastOccupiedRow = -1;
        }

        /// <summary>
        /// Uses the current colCount. For example, with 11 columns, col 3, row 2 gives 3 + 2 * 11 =
        /// 25.
        /// </summary>
        private int GetOneDimensionalIndex(int col, int row)
        {
            return col + row * (colCount);
        }

        /// <summary>
        /// Returns the one dimensional index. Have to be independent from instances.
        /// </summary>
        /// <param name="col"></param>
        /// <param name="row"></param>
        /// <param name="colCount"></param>
        /// <returns></returns>
        public static int GetOneDimensionalIndex(int col, int row, int colCount)
        {
            // The same formula with an explicit width, so Resize and the row methods can compute
            // keys for a width that differs from colCount.
            return col + row * (colCount);
        }

        /// <summary>
        /// Returns the one dimensional index independent from instances.
        /// Can be used for balls and colliders too.
        /// </summary>
        /// <param name="col"></param>
        /// <param name="row"></param>
        /// <param name="layer">For balls, you can give -1. Top collider 101, bottom collider 99</param>
        /// <param name="colCount"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public static int GetOneDimensionalIndex(int col, int row, int layer, int colCount, int rowCount)
        {
            // Each row spans colCount + 1 slots and each layer spans (colCount + 1) * (rowCount +
            // 1) slots. For example, with 11 columns and 10 rows, col 3, row 2, layer 1 gives 3 +
            // 2 * 12 + 1 * 132 = 159.
            int i = 1;
            int j = colCount + 1;
            int k = (colCount + 1) * (rowCount + 1);
            int l = 0;

            return i * col + j * row + k * layer + l;
        }

        /// <summary>
        /// Gathers the keys of all layers, sorts them, and turns the smallest and largest into rows
        /// by integer division by colCount. For example, keys 25 and 67 with 11 columns give rows 2
        /// and 6. With no keys, both bounds go back to -1.
        /// </summary>
        private void UpdateFirstAndLastOccupiedRows()
        {
            var allKeys = new List<int>();

            foreach (KeyValuePair<int, SortedList<int, T>> gridKvp in m_grids)
            {
                allKeys.AddRange(gridKvp.Value.Keys);
            }

            if (allKeys.Count > 0)
            {
                allKeys.Sort();
                m_firstOccupiedRow = allKeys[0] / colCount;
                m_lastOccupiedRow = allKeys[allKeys.Count - 1] / colCount;
            }
            else
            {
                m_firstOccupiedRow = -1;
                m_lastOccupiedRow = -1;
            }
        }
    }
}
