/*
 * Contract for the hex grid that holds bubbles. A cell is found by column and row, or by a
 * VectorHex, plus a layer that defaults to 0, and grid positions convert to local and world
 * positions. Listeners learn of added and removed bubbles and of size changes through its events.
 * A board can be saved to a BoardMemento and rebuilt from one.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public interface IBoard
    {
        event Action<IBubble> BubbleAddedEvent;
        event Action<IBubble> BubbleRemovedEvent;
        /// <summary>
        /// Carries two integers; Resize also takes a column count and a second integer.
        /// </summary>
        event Action<int, int> BoardSizeChanged;

        void RepositionBubbles();
        BubbleColorMask GetBubbleColorsOnBoard();

	    BubbleColorMask levelBubbleColors { get; set; }
	    Transform bubbleContainer { get; }

	    BoardMemento CreateMemento();
        /// <summary>
        /// A bubble database is passed in as well, since the memento holds BubbleTypeBubbleDataPair
        /// entries rather than IBubble instances.
        /// </summary>
        void LoadMemento(BoardMemento memento, IBubbleDatabase bubbleDatabse);

        bool IsValidGridPosition(VectorHex p);

        /// <summary>
        /// Because layer defaults to 0, callers that leave it out touch only that layer.
        /// </summary>
        IBubble GetCell(int col, int row, int layer = 0);
        IBubble GetCell(VectorHex position, int layer = 0);

        int colCount { get; }

        float minY { get; }

        void RemoveCell(int col, int row, int layer = 0);

        void InsertRows(int rowIndex, int noOfRowsToAdd);


        int firstOccupiedRow { get; }
        int lastOccupiedRow { get; }

        void RemoveRows(int rowIndex, int noOfRowsToRemove);

        float verticalDistanceBetweenBubbles { get; }

	    float cellRadius { get; }

        IBubble[] cells { get; }

        VectorHex GetIndexFromWorldPoint(Vector2 worldPosition);

        List<IBubble> GetCells(int lAYER);
        /// <summary>
        /// The int overload picks cells by layer, while this one picks them by grid position.
        /// </summary>
        List<IBubble> GetCells(VectorHex gridPosition);

        void SetCell(int col, int row, IBubble bubble, int layer = 0);

        void RemoveCell(VectorHex gridPosition, int layer = 0);

        /// <summary>
        /// Unlike RemoveCell, the plural RemoveCells takes no layer argument.
        /// </summary>
        void RemoveCells(int col, int row);

        void RemoveCells(VectorHex gridPosition);

        Vector2 GetLocalPosition(VectorHex gridPosition);

        Vector2 GetWorldPosition(VectorHex gridPosition);

        void SetCell(VectorHex gridPosition, IBubble cell, int layer = 0);
        float maxY { get; }
        Transform Transform { get; }

        /// <summary>
        /// The NonAlloc forms fill a caller's array passed by ref and return an int, rather than
        /// building a new List as GetCells does.
        /// </summary>
        int GetCellsNonAlloc(ref IBubble[] preAllocatedArray, int col, int row);

        int GetCellsNonAlloc(ref IBubble[] preAllocatedArray, VectorHex gridPosition);

        int GetCellsNonAlloc(ref IBubble[] preAllocatedArray, int layer = 0);

        int GetAllCellsNonAlloc(ref IBubble[] preAllocatedArray);
        void Init();

        void Finish();

        void Clear();

        int GetSize();

        Transform ceiling { get; }

        int rowCount{ get; }
        /// <summary>
        /// useLastOccupiedRow defaults to true when callers omit it.
        /// </summary>
        float GetScrollAmount(int maxRowsOnScreen, bool useLastOccupiedRow = true);

        void Resize(int colCount, int v);

        /// <summary>
        /// Try-style: the bool says whether an index was found, and the index goes to the out
        /// parameter.
        /// </summary>
        bool GetNearestAvailableIndexFromWorldPoint(Vector2 position, out VectorHex bubblePositionOnBoard);

        void ClearAndDestroyBubbles();

        void SpawnRowNumbers();

        void ClearRowNumbers();
    }
}
