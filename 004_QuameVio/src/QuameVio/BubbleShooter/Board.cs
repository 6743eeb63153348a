/*
 * Holds the hex bubble grid and converts between cells, container-local points and world points,
 * keeping each stored bubble's GameObject parented and placed to match its cell. SetCell,
 * RemoveCell and Resize extend the base grid with placement and raise the added, removed and size
 * events after the grid has changed. GetIndexFromLocalPoint turns a point into a cell, and the
 * nearest-available methods fall back to the closest free neighbour. CreateMemento and LoadMemento
 * save and rebuild the board together with its color randomizers, and row-number markers are
 * spawned and cleared as a pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace QuameVio.BubbleShooter {
    public class Board : BaseGrid<IBubble>, IBoard {
        /// <summary>
        /// Parent of every placed bubble; all local positions are relative to it, and Init falls
        /// back to this board's own transform when it is unassigned.
        /// </summary>
        [FormerlySerializedAs("bubbleContainer")][SerializeField] private Transform m_bubbleContainer;
        public Transform bubbleContainer { get { return m_bubbleContainer; } }

        [FormerlySerializedAs("ceiling")][SerializeField] private Transform m_ceiling;
        public Transform ceiling { get { return m_ceiling; } }

        /// <summary>
        /// Column pitch is twice this radius and row pitch is sqrt(3) times it, so 0.5 gives 1.0
        /// and about 0.866.
        /// </summary>
        [SerializeField] private float m_cellRadius = 0.5f;
        [SerializeField] private GameObject m_rowMarkerPrefab;

        public event Action<IBubble> BubbleAddedEvent;
        public event Action<IBubble> BubbleRemovedEvent;
        public event Action<int, int> BoardSizeChanged;

        
        /// <summary>
        /// A stored 0 hides the row markers; a missing key counts as 1, so they show.
        /// </summary>
        const string ShowRowNumberKey = "EditorShowRowNumber";

        public BubbleColorMask levelBubbleColors { get; set; }

        /// <summary>
        /// Used by minY; GetScrollAmount takes its own parameter of the same name instead.
        /// </summary>
        public int maxRowsOnScreen = 10;

        /// <summary>
        /// Added to the camera's top edge in maxY, so the default puts the board top 1.2 world
        /// units below it.
        /// </summary>
        public float topOfScreenOffset = -1.2f;

        public Transform Transform { get { return transform; } }

        /// <summary>
        /// Assigned only by LoadMemento and handed back by reference in CreateMemento, so it stays
        /// null until a memento is loaded.
        /// </summary>
        Dictionary<RandomType, ColorRandomizer> currentColorRandomizers;

        int IBoard.colCount { get { return colCount; } }
        int IBoard.rowCount { get { return rowCount; } }
        int IBoard.firstOccupiedRow { get { return firstOccupiedRow; } }
        int IBoard.lastOccupiedRow { get { return lastOccupiedRow; } }
        IBubble[] IBoard.cells { get { return cells; } }

        /// <summary>
        /// Without this, an unassigned container stays null and the world-point conversions, which
        /// read bubbleContainer.position, cannot run.
        /// </summary>
        public virtual void Init() {
            if (!m_bubbleContainer) {
                m_bubbleContainer = transform;
            }
        }

        /// <summary>
        /// Invalid positions, such as the last column of an odd row, are logged and dropped without
        /// touching the bubble; otherwise the bubble is stored first, then reparented and snapped
        /// to its cell center, and BubbleAddedEvent fires last, on a fully placed bubble.
        /// </summary>
        public override void SetCell(int col, int row, IBubble bubble, int layer = 0) {
            VectorHex cellIndex = VectorHex.FromColumnRowCoordinates(col, row);
            if (!IsValidGridPosition(cellIndex)) {
                LogIt.Warn(cellIndex + " is not a valid grid position");
                return;
            }

            base.SetCell(col, row, bubble, layer);

            bubble.gameObject.transform.parent = bubbleContainer;
            bubble.gameObject.transform.localPosition = GetLocalPosition(cellIndex);
            bubble.gameObject.transform.localRotation = Quaternion.identity;
            bubble.gameObject.layer = 8;
            bubble.isOnBoard = true;

            if (BubbleAddedEvent != null) {
                BubbleAddedEvent(bubble);
            }
        }

        /// <summary>
        /// The bubble is fetched before the base removal so it can still be detached and reported;
        /// an empty cell logs an error and returns. The GameObject is only unparented and flagged
        /// off the board, not destroyed.
        /// </summary>
        public override void RemoveCell(int col, int row, int layer = 0) {
            IBubble bubble = GetCell(col, row, layer);
            if (bubble == null) {
                LogIt.Error("Board", "RemoveCell was asked to remove a bubble at col " + col + ", row " + row +" that does not exist on layer " + layer);
                return;
            }

            base.RemoveCell(col, row, layer);

            bubble.gameObject.transform.parent = null;

            bubble.isOnBoard = false;

            if (BubbleRemovedEvent != null) {
                BubbleRemovedEvent(bubble);
            }
        }

        public override void Resize(int newColCount, int newRowCount) {
            base.Resize(newColCount, newRowCount);

            RepositionBubbles();

            if (BoardSizeChanged != null) {
                BoardSizeChanged(newColCount, newRowCount);
            }
        }

        /// <summary>
        /// Inverse of GetLocalPosition: gridUnitHeight works out to the row pitch, and rows grow
        /// downward, hence the negated y. Odd rows subtract one radius before dividing by the
        /// column pitch. With radius 0.5, point (1.2, -1.0) gives row floor(1.0 / 0.866) = 1, odd,
        /// so column floor((1.2 - 0.5) / 1.0) = 0. Points left of or above the grid give negative
        /// indices, which IsValidGridPosition rejects.
        /// </summary>
        public virtual VectorHex GetIndexFromLocalPoint(Vector2 localPosition) {
            float distBetweenRows = Mathf.Sqrt(3 * (cellRadius * cellRadius));
            float spaceBetweenBubbles = 2 * cellRadius - distBetweenRows;//gap between the bubbles, to prevent overlaps
            float distBetweenBubbles = 2 * cellRadius;
            float gridUnitHeight = 2 * cellRadius - spaceBetweenBubbles;

            int indexCol;
            int indexRow = Mathf.FloorToInt(-localPosition.y / gridUnitHeight);

            if (indexRow % 2 == 0) {
                indexCol = Mathf.FloorToInt(localPosition.x / distBetweenBubbles);
            } else {
                indexCol = Mathf.FloorToInt((localPosition.x - cellRadius) / distBetweenBubbles);
            }

            return VectorHex.FromColumnRowCoordinates(indexCol, indexRow);
        }

        /// <summary>
        /// Only the container's position is subtracted; its rotation and scale are not undone,
        /// unlike GetWorldPosition, which uses TransformPoint.
        /// </summary>
        public VectorHex GetIndexFromWorldPoint(Vector2 worldPosition) {
            return GetIndexFromLocalPoint(worldPosition - (Vector2)bubbleContainer.position);
        }

        /// <summary>
        /// Returns the cell under the point if it is in the grid and empty on layer 0. Otherwise it
        /// checks that cell's six neighbours, skipping rows above firstOccupiedRow, invalid cells
        /// and occupied ones, and keeps the one whose world center is nearest by squared distance;
        /// ties go to the earlier neighbour because the comparison is strict. With no candidate it
        /// returns false, leaving gridPosition at the unavailable index.
        /// </summary>
        public bool GetNearestAvailableIndexFromLocalPoint(Vector2 localPosition, out VectorHex gridPosition) {
            gridPosition = GetIndexFromLocalPoint(localPosition);
            if (IsValidGridPosition(gridPosition) && GetCell(gridPosition, 0) == null) {
                return true;
            }

            VectorHex[] neighborsFromClick = new VectorHex[6];
            gridPosition.GetNeighborsNonAlloc(neighborsFromClick);

            VectorHex closestNeighbor = new VectorHex();
            float? closestSqrDistance = null;
            foreach (VectorHex neighbor in neighborsFromClick) {
                if (neighbor.row < firstOccupiedRow) {
                    continue;
                } else if (!IsValidGridPosition(neighbor)) {
                    continue;
                } else if (GetCell(neighbor, 0) != null) {
                    continue;
                } else {
                    Vector2 bubblePosition = (Vector2)bubbleContainer.position + localPosition;
                    Vector2 spacePosition = GetWorldPosition(neighbor);
                    float squaredDistance = (spacePosition - bubblePosition).sqrMagnitude;
                    if (!closestSqrDistance.HasValue) {
                        closestSqrDistance = squaredDistance;
                        closestNeighbor = neighbor;
                    } else {
                        closestNeighbor = squaredDistance < closestSqrDistance.Value ? neighbor : closestNeighbor;
                        closestSqrDistance = squaredDistance < closestSqrDistance.Value ? squaredDistance : closestSqrDistance.Value;
                    }
                }
            }

            if (closestSqrDistance.HasValue) {
                gridPosition = closestNeighbor;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Empties the grid storage directly, bypassing RemoveCell: no events fire and the bubble
        /// GameObjects are left as they are.
        /// </summary>
        public void Finish() {
            m_grids.Clear();
        }

        public bool GetNearestAvailableIndexFromWorldPoint(Vector2 worldPosition, out VectorHex gridPosition) {
            return GetNearestAvailableIndexFromLocalPoint(worldPosition - (Vector2)bubbleContainer.position, out gridPosition);
        }

        /// <summary>
        /// Even rows put column 0's center one radius from the left edge; odd rows add another
        /// radius so they sit between even-row bubbles. With radius 0.5, row 1 column 2 lands at x
        /// = 1.0 + 2 * 1.0 = 3.0, y = -0.5 - 0.866 = -1.366.
        /// </summary>
        public virtual Vector2 GetLocalPosition(VectorHex gridPosition) {
            float distBetweenRows = Mathf.Sqrt(3 * (cellRadius * cellRadius));
            float upShift = gridPosition.row * distBetweenRows;
            float distBetweenBubbles = 2 * cellRadius;
            float leftShift;
            if (gridPosition.row % 2 == 0) {
                leftShift = cellRadius + gridPosition.col * distBetweenBubbles;
            } else {
                leftShift = 2* cellRadius + gridPosition.col * distBetweenBubbles;
            }

            float x = leftShift;
            float y = -cellRadius - upShift;

            return new Vector2(x, y);
        }

        /// <summary>
        /// Same layout without the odd-row shift; SpawnRowNumbers passes column -1, giving x =
        /// -radius on every row, left of the grid.
        /// </summary>
        public virtual Vector2 GetLocalPositionNoOffset(VectorHex gridPosition) {
            float distBetweenRows = Mathf.Sqrt(3 * (cellRadius * cellRadius));
            float upShift = gridPosition.row * distBetweenRows;
            float distBetweenBubbles = 2 * cellRadius;
            float leftShift;
            
            leftShift = cellRadius + gridPosition.col * distBetweenBubbles;
            
            float x = leftShift;
            float y = -cellRadius - upShift;
            
            return new Vector2(x, y);
        }

        public Vector2 GetWorldPosition(VectorHex boardPosition) {
            Vector2 worldPosition = GetLocalPosition(boardPosition);
            return bubbleContainer.TransformPoint(worldPosition);
        }

        /// <summary>
        /// Odd rows hold one cell fewer: with 8 columns, even rows accept 0 to 7 and odd rows 0 to
        /// 6.
        /// </summary>
        public virtual bool IsValidGridPosition(VectorHex gridPosition) {
            if (gridPosition.col < 0) {
                return false;
            }
            if (gridPosition.row < 0) {
                return false;
            }
            if (gridPosition.col >= colCount) {
                return false;
            }
            if (gridPosition.row % 2 != 0) {
                if (gridPosition.col >= colCount - 1) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collects the distinct colors of live bubbles (not popped, dropped or scheduled to pop)
        /// by testing every enum value against each mask; all-color bubbles are skipped. The array
        /// follows HashSet order, which is not guaranteed.
        /// </summary>
        public BubbleColorMask[] GetBubbleColorsOnBoardAsArray() {
            HashSet<BubbleColorMask> colorSet = new HashSet<BubbleColorMask>();

            foreach (KeyValuePair<int, SortedList<int, IBubble>> row in m_grids) {
                int rowIndex = row.Key;
                SortedList<int, IBubble> currentRow = row.Value;

                foreach (KeyValuePair<int, IBubble> col in currentRow) {
                    int colIndex = col.Key;
                    IBubble cell = col.Value;
                    if (cell == null) {
                        continue;
                    } else if (cell.isPopped || cell.isDropped || cell.isScheduledToPop) {
                        continue;
                    }

                    foreach (BubbleColorMask color in Enum.GetValues(typeof(BubbleColorMask))) {
                        if (cell.bubbleColorMask.IsColor(color) && !cell.bubbleColorMask.IsEverything()) {
                            colorSet.Add(color);
                        }
                    }
                }
            }

            List<BubbleColorMask> output = new List<BubbleColorMask>(colorSet);
            return output.ToArray();
        }

        /// <summary>
        /// Same filtering, but whole masks are ORed together; a red bubble and a red-blue bubble
        /// give red | blue, and a mask equal to the six-color union adds nothing.
        /// </summary>
        public BubbleColorMask GetBubbleColorsOnBoard() {
            BubbleColorMask foundColors = BubbleColorMask.colorless;
            BubbleColorMask everything = BubbleColorMask.red |
                                         BubbleColorMask.yellow |
                                         BubbleColorMask.green |
                                         BubbleColorMask.blue |
                                         BubbleColorMask.purple |
                                         BubbleColorMask.teal;

            foreach (KeyValuePair<int, SortedList<int, IBubble>> row in m_grids) {
                SortedList<int, IBubble> currentRow = row.Value;

                foreach (KeyValuePair<int, IBubble> col in currentRow) {
                    IBubble cell = col.Value;
                    if (cell == null) {
                        continue;
                    } else if (cell.isPopped || cell.isDropped || cell.isScheduledToPop) {
                        continue;
                    } else if (cell.bubbleColorMask == everything) {
                        continue;
                    }

                    foundColors |= cell.bubbleColorMask;
                }
            }

            return foundColors;
        }

        /// <summary>
        /// Built from maxY, the container's current y and the row pitch; when at least
        /// maxRowsOnScreen rows are counted, each row beyond that limit adds one pitch. Example:
        /// maxY 4, container y 2, pitch 0.866, rows 0 to 14, limit 10: 15 rows, so 4 + 5 * 0.866 -
        /// 2 + 0 = 6.33. With useLastOccupiedRow false, rows up to rowCount - 1 count.
        /// </summary>
        public float GetScrollAmount(int maxRowsOnScreen, bool useLastOccupiedRow = true) {
            int firstRow = firstOccupiedRow;
            int lastRow = (!useLastOccupiedRow ? rowCount - 1 : lastOccupiedRow);
            int rowsToScroll = lastRow - firstRow + 1;

            if (rowsToScroll < maxRowsOnScreen) {
                return maxY - bubbleContainer.position.y + firstRow * verticalDistanceBetweenBubbles;
            } else {
                return maxY + (rowsToScroll - maxRowsOnScreen) * verticalDistanceBetweenBubbles - bubbleContainer.position.y + firstRow * verticalDistanceBetweenBubbles;
            }
        }

        /// <summary>
        /// Every stored entry is dereferenced, so the grid must hold no null entries when this
        /// runs.
        /// </summary>
        public void RepositionBubbles() {
            foreach (KeyValuePair<int, SortedList<int, IBubble>> row in m_grids) {
                SortedList<int, IBubble> currentRow = row.Value;

                foreach (KeyValuePair<int, IBubble> col in currentRow) {
                    IBubble cell = col.Value;
                    cell.gameObject.transform.parent = bubbleContainer;
                    cell.gameObject.transform.localPosition = GetLocalPosition(cell.Position);
                }
            }
        }

        public float cellRadius { get { return m_cellRadius; } }
        public float verticalDistanceBetweenBubbles { get { return Mathf.Sqrt(3 * (cellRadius * cellRadius)); } }
        public float maxY { 
            get {
                // Reads Camera.main on each call, so a main camera must exist whenever maxY, minY
                // or GetScrollAmount is used.
                float screenTopY = Camera.main.ScreenToWorldPoint(Vector3.up * Screen.height).y;
                return screenTopY + topOfScreenOffset;
            }
        }

        public float minY {
            get {
                // With the default 10 rows at pitch 0.866, minY sits 8.66 units below maxY.
                return maxY - maxRowsOnScreen * verticalDistanceBetweenBubbles;
            }
        }

        /// <summary>
        /// Scans by column, then row, saving every non-null bubble on every layer; this is the
        /// order LoadMemento recreates them in.
        /// </summary>
        public BoardMemento CreateMemento() {
            List<BubbleTypeBubbleDataPair> pairs = new List<BubbleTypeBubbleDataPair>();
            for (int col = 0; col < colCount; col++) {
                for (int row = 0; row < rowCount; row++) {
                    VectorHex pos = VectorHex.FromColumnRowCoordinates(col, row);
                    List<IBubble> bubbles = GetCells(pos);
                    if (bubbles != null) {
                        foreach (IBubble bubble in bubbles) {
                            if (bubble != null) {
                                BubbleTypeBubbleDataPair pair = new BubbleTypeBubbleDataPair();
                                pair.bubbleType = bubble.bubbleType;
                                pair.bubbleData = bubble.GetSaveData();
                                pairs.Add(pair);
                            }
                        }
                    }
                }
            }
            return new BoardMemento() {
                Bubbles = pairs,
                ColorRandomizers = currentColorRandomizers
            };
        }

        /// <summary>
        /// Destroys the current bubbles and shrinks the grid to one row first, which also raises
        /// BoardSizeChanged. Each pair instantiates its type's prefab, falling back to type 0 when
        /// none is found, loads its data and goes through SetCell at the column, row and layer the
        /// bubble reports after Load, so the added events fire.
        /// </summary>
        public void LoadMemento(BoardMemento memento, IBubbleDatabase bubbleDatabase) {
            ClearAndDestroyBubbles();
            Resize(colCount, 1); // reset rows
            currentColorRandomizers = memento.ColorRandomizers;
            float lastSpawnedRow = -1.0f;
            foreach (BubbleTypeBubbleDataPair pair in memento.Bubbles) {
                int bubbleType = pair.bubbleType;
                GameObject bubblePrefab = bubbleDatabase.GetBubblePrefab(bubbleType);
                if (bubblePrefab == null) {
                    bubbleType = 0; // Attempt to fallback to a normal bubble
                    bubblePrefab = bubbleDatabase.GetBubblePrefab(bubbleType);
                }
                GameObject bubbleObject = Instantiate(bubblePrefab);
                IBubble bubble = bubbleObject.GetComponent<IBubble>();
                bubble.board = this;
                bubble.bubbleType = bubbleType;
                bubble.Load(pair.bubbleData);
                if (bubble is ColoredBubble) {
                    ColoredBubble coloredBubble = (ColoredBubble)bubble;
                    // A randomizable bubble with no matching randomizer is made non-randomizable,
                    // so the next check only normalizes bubbles that got one.
                    if (coloredBubble.isRandomizable && !memento.ColorRandomizers.ContainsKey(coloredBubble.randomType)) {
                        coloredBubble.isRandomizable = false;
                    }
                    if (coloredBubble.isRandomizable && memento.ColorRandomizers.ContainsKey(coloredBubble.randomType)) {
                        coloredBubble.colorRandomizer = memento.ColorRandomizers[coloredBubble.randomType];
                        coloredBubble.Normalize();
                    }
                }
                // Each side takes a randomizer only when that side is randomizable and the memento
                // has one; Normalize depends on isRandomizable alone.
                if (bubble is QuameVio.Lannodex.Bubbles.DoubleColorBubble) {
                    QuameVio.Lannodex.Bubbles.DoubleColorBubble coloredBubble = (QuameVio.Lannodex.Bubbles.DoubleColorBubble)bubble;
                    if (coloredBubble.isRightRandomizable && memento.ColorRandomizers.ContainsKey(coloredBubble.rightRandomType)) {
                        coloredBubble.rightColorRandomizer = memento.ColorRandomizers[coloredBubble.rightRandomType];
                    }
                    if (coloredBubble.isLeftRandomizable && memento.ColorRandomizers.ContainsKey(coloredBubble.leftRandomType)) {
                        coloredBubble.leftColorRandomizer = memento.ColorRandomizers[coloredBubble.leftRandomType];
                    }
                    if (coloredBubble.isRandomizable) {
                        coloredBubble.Normalize();
                    }
                }
                SetCell(bubble.col, bubble.row, bubble, bubble.layer);
                if (bubble.row > lastSpawnedRow) {
                    lastSpawnedRow = bubble.row;
                }
            }
        }
        
        List<GameObject> m_spawnedRowMarkers = new List<GameObject>();
        
        /// <summary>
        /// One marker per row from 0 to lastOccupiedRow, counting down: with lastOccupiedRow 4, row
        /// 0 shows 5 and row 4 shows 1. Calling again without ClearRowNumbers adds a second set.
        /// </summary>
        public void SpawnRowNumbers() {
            if (PlayerPrefs.GetInt(ShowRowNumberKey,1) == 0) {
                return;
            }
            
            int maxRow = lastOccupiedRow;
            for (int i = 0; i <= maxRow; i++) {
                GameObject marker = Instantiate(m_rowMarkerPrefab);

                VectorHex gridPosition = VectorHex.FromColumnRowCoordinates(-1, i);
                Vector2 pos = GetLocalPositionNoOffset(gridPosition);
                marker.transform.parent = bubbleContainer;
                marker.transform.localPosition = pos;

                Text title = marker.GetComponentInChildren<Text>();
                title.text = (maxRow - i + 1).ToString();

                m_spawnedRowMarkers.Add(marker);
            }
        }

        public void ClearRowNumbers() {
            for (int i = 0; i < m_spawnedRowMarkers.Count; i++) {
                Destroy(m_spawnedRowMarkers[i]);
            }
            m_spawnedRowMarkers.Clear();
        }

        public void ClearAndDestroyBubbles() {
            // Read before Clear empties the grid, so the bubbles can still be destroyed
            // afterwards.
            IBubble[] tempCells = cells;
            Clear();
            foreach (IBubble cell in tempCells) {
                Destroy(cell.gameObject);
            }
        }

        void IBoard.SetCell(VectorHex gridPosition, IBubble cell, int layer) {
            SetCell(gridPosition, cell, layer);
        }
    }
}
