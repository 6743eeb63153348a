/*
 * Draws the editor's drag-selection rectangle and a ghost preview of the clipboard that follows
 * the mouse. The rectangle is a closed five-point LineRenderer loop between the view model's
 * selection start and last positions. The ghost is a separate Board made from a prefab and filled
 * with pooled bubbles from the clipboard data. It is built once and afterwards only moved, so a
 * clipboard change destroys it before rebuilding. When pasting negative space is on, the ghost
 * also marks selected cells that hold no bubble.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using QuameVio.BubbleShooter.LevelEditor;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class SelectionBoxView : QuameVio.Windowing.BaseView<ILevelEditorBoardViewModel>
    {
        [SerializeField] private Board mGhostBoardPrefab;
        [SerializeField] private GameObject m_willEraseIndicatorPrefab;

        /// <summary>
        /// Depth shared by the rectangle corners, the ghost board and the erase indicators.
        /// </summary>
        [SerializeField] private float zPosition = -5f;
        /// <summary>
        /// Added to the mouse world position, placing the ghost 0.15 units left of and 0.25 units
        /// above the cursor.
        /// </summary>
        [SerializeField] private Vector2 ghostOffset = new Vector2(-0.15f, 0.25f);

        /// <summary>
        /// Null whenever no ghost exists; UpdateGhost builds a new one only in that state.
        /// </summary>
        private IBoard mGhostBoard = null;
        private LineRenderer mLineRenderer = null;

        private void Awake()
        {
            mLineRenderer = GetComponentInChildren<LineRenderer>();
            mLineRenderer.useWorldSpace = true;
            // Five points so the last can repeat the first and close the outline.
            mLineRenderer.positionCount = 5;
            ClearRect();
        }

        private void Update()
        {
            // On release, the ghost that was hidden while the button was held can be shown again.
            if (Input.GetMouseButtonUp(0))
            {
                RefreshView();
            }
        }

        private void ClearRect()
        {
            if(mLineRenderer == null)
            {
                return;
            }

            mLineRenderer.enabled = false;
        }

        private void UpdateRect()
        {
            if (!ViewModel.SelectionToolActive ||
               ViewModel.SelectionStartWorldPosition == null ||
               ViewModel.SelectionLastWorldPosition == null)
            {
                ClearRect();
                return;
            }

            Vector2 start = ViewModel.SelectionStartWorldPosition.Value;
            Vector2 current = ViewModel.SelectionLastWorldPosition.Value;

            // Corners come from the min and max of both points, so any drag direction gives the
            // same box: start (2, 1) with current (0, 3) gives top-left (0, 3), top-right (2, 3),
            // bottom-right (2, 1) and bottom-left (0, 1).
            Vector3 topLeft = new Vector3(Mathf.Min(start.x, current.x), Mathf.Max(start.y, current.y));
            Vector3 topRight = new Vector3(Mathf.Max(start.x, current.x), Mathf.Max(start.y, current.y));
            Vector3 bottomLeft = new Vector3(Mathf.Min(start.x, current.x), Mathf.Min(start.y, current.y));
            Vector3 bottomRight = new Vector3(Mathf.Max(start.x, current.x), Mathf.Min(start.y, current.y));

            topLeft.z = topRight.z = bottomLeft.z = bottomRight.z = zPosition;

            mLineRenderer.enabled = true;
            mLineRenderer.SetPosition(0, topLeft);
            mLineRenderer.SetPosition(1, topRight);
            mLineRenderer.SetPosition(2, bottomRight);
            mLineRenderer.SetPosition(3, bottomLeft);
            mLineRenderer.SetPosition(4, topLeft);
        }

        protected override void RefreshView()
        {
            UpdateRect();
            UpdateGhost();
        }

        protected override void RefreshProperty(string key)
        {
            switch (key)
            {
                case "Clipboard":
                    // Bubbles are placed only when the ghost is created, so a new clipboard needs
                    // the old ghost destroyed first.
                    DestroyGhost();
                    UpdateGhost();
                    break;
                default:
                    RefreshView();
                    break;
            }                
        }

        private void UpdateGhost()
        {
            // The ghost is hidden while the left button is held, while the tool is off and while
            // the clipboard selection is empty.
            if (!Input.GetMouseButton(0) &&
                ViewModel.SelectionToolActive &&
                ViewModel.Clipboard.SelectionPositions != null &&
                ViewModel.Clipboard.SelectionPositions.Length > 0)
            {
                UpdateGhost(ViewModel.Clipboard);
            }
            else
            {
                DestroyGhost();
            }
        }

        private void UpdateGhost(LevelEditorSelection clipboard)
        {
            if (clipboard.SelectionPositions == null ||
                clipboard.SelectionPositions.Length <= 0)
            {
                DestroyGhost();
                return;
            }

            if (mGhostBoard == null)
            {
                Board newGhostBoard = Instantiate(mGhostBoardPrefab);

                // Here we create our ghostBubbles
                mGhostBoard = newGhostBoard;
                foreach (BubbleTypeBubbleDataPair entry in clipboard.BubbleData)
                {
                    // Each bubble's column and row are read from its saved data and turned into a
                    // hex position on the ghost board.
                    int col = (int)entry.bubbleData["col"];
                    int row = (int)entry.bubbleData["row"];
                    VectorHex _p = VectorHex.FromColumnRowCoordinates(col, row);
                    VectorHex spawnP = VectorHex.Zero + _p;

                    int i = entry.bubbleType;

                    GameObject prefab = ViewModel.LevelEditor.bubbleDatabase.GetBubblePrefab(i);
                    // Taken from the pool, loaded with the clipboard's saved data and registered
                    // in the ghost board cell for its layer.
                    GameObject gO = PoolManager.GetInstance(prefab);
                    IBubble bubble = gO.GetComponent<IBubble>();
                    bubble.Position = spawnP;
                    bubble.board = mGhostBoard;
                    bubble.bubbleType = i;
                    bubble.Load(entry.bubbleData);

                    mGhostBoard.SetCell ( spawnP, bubble, bubble.layer);
                }
            }

            UpdateEraseIndicators(clipboard);

            // Recomputed on every refresh so the ghost tracks the current mouse position.
            Vector3 worldPosition = ViewModel.CurrentMouseWorldPosition + (Vector3)ghostOffset;
            worldPosition.z = zPosition;
            mGhostBoard.Transform.position = worldPosition;
        }

        void UpdateEraseIndicators ( LevelEditorSelection clipboard )
        {
            if ( mGhostBoard == null )
            {
                if (clipboard.SelectionPositions != null &&
                    clipboard.SelectionPositions.Length > 0)
                {
                    LogIt.Error(this, "Cannot update eraser indicators without an already existing GhostBoard.");
                }
                return;
            }

            // The previous indicator container is removed on each call so indicators do not pile
            // up; with negative space off, none are made.
            Transform found = mGhostBoard.Transform.Find("EraserIndicators");
            if (found != null ) Destroy(found.gameObject);

            if ( !ViewModel.PasteNegativeSpace )
            {
                return;
            }

            GameObject blankContainer = new GameObject("EraserIndicators");
            blankContainer.transform.SetParent(mGhostBoard.Transform);
            blankContainer.transform.localPosition = Vector3.zero;
            blankContainer.transform.localScale = Vector3.one;

            // Cells holding a bubble get no indicator. For example, five selected cells with three
            // bubbles yield two indicators.
            HashSet<VectorHex> hexesWithBubbles = new HashSet<VectorHex>();
            foreach (BubbleTypeBubbleDataPair entry in clipboard.BubbleData)
            {
                int col = (int)entry.bubbleData["col"];
                int row = (int)entry.bubbleData["row"];
                VectorHex _p = VectorHex.FromColumnRowCoordinates(col, row);
                hexesWithBubbles.Add(_p);
            }

            foreach ( VectorHex selectionPos in clipboard.SelectionPositions ) {
                if(hexesWithBubbles.Contains(selectionPos)) {
                    // Skip
                    continue;
                }

                GameObject will = Instantiate(m_willEraseIndicatorPrefab, blankContainer.transform);
                // Indicators are children of the ghost, so they move with it when its position is
                // set after this call.
                Vector3 worldPos = mGhostBoard.GetWorldPosition(selectionPos);
                worldPos.z = zPosition;
                will.transform.position = worldPos;
            }
        }

        private void DestroyGhost()
        {
            if (mGhostBoard != null)
            {
                Destroy(mGhostBoard.Transform.gameObject);
            }

            // Cleared even when there was nothing to destroy, so the next UpdateGhost always
            // starts a fresh ghost.
            mGhostBoard = null;
        }
    }
}
