/*
 * Places separator line instances beside the board's occupied rows, one every SegmentSize rows
 * plus one above the first occupied row, and keeps them following the board's bubble container.
 * Init subscribes to the board's size-change event and, after five end-of-frame waits, reapplies
 * isVisible so the lines appear or clear. Changing visibility, the segment size or the board size
 * rebuilds the lines through Redraw, which clears the previous ones first. board must be set
 * before Init, and LateUpdate and Redraw both read it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class SegmentSeparator : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_linePrefab;

        private const float Y_OFFSET = -0.45f;
        private const float X_OFFSET = 5.18f;

        private const float Y_OFFSET_GHOST_HOUSE = -0.92f;
        private const float X_OFFSET_GHOST_HOUSE = 4.5f;

        private bool m_isVisible;
        private int m_segmentSize = 10;
        /// <summary>
        /// Lines created by the latest Redraw; Clear destroys them.
        /// </summary>
        private List<GameObject> m_Instances = new List<GameObject>();

        public IBoard board { get; set; }

        public bool isVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                // Setting true rebuilds the lines and false destroys them, so assigning the same
                // value again still does this, which WaitThenDisplay relies on.
                m_isVisible = value;
                if (m_isVisible)
                {
                    Redraw();
                }
                else
                {
                    Clear();
                }
            }
        }

        private void OnDestroy()
        {
            if (board != null)
            {
                board.BoardSizeChanged -= OnBoardSizeChanged;
            }
        }

        public void Init()
        {
            // Removing before adding keeps repeated Init calls from subscribing twice.
            board.BoardSizeChanged -= OnBoardSizeChanged;
            board.BoardSizeChanged += OnBoardSizeChanged;

            m_Instances.Clear();
            StartCoroutine(WaitThenDisplay());
        }

        System.Collections.IEnumerator WaitThenDisplay()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            isVisible = isVisible;
        }

        private void LateUpdate()
        {
            // Copies the container's position each frame so the lines keep pace with the board
            // when it moves.
            transform.position = board.bubbleContainer.transform.position;
        }

        public void Redraw()
        {
            Clear();
            if (!isVisible)
            {
                return;
            }

            // We already start with Grid.CENTER_OFFSET_Y + 1, so initialize to 0
            int column = 0;

            // lastOccupiedRow is excluded. With SegmentSize 10 and rows 0 to 24, lines go at rows
            // -1, 9 and 19, because column reaches 10 on rows 9 and 19 and then resets to 0.
            for (int y = board.firstOccupiedRow; y < board.lastOccupiedRow; y++)
            {
                column++;

                int index = y;
                bool isSegment = false;

                // Once it reaches the Segment size, we want to draw the next line, and reset
                if (column >= SegmentSize)
                {
                    column = 0;
                    isSegment = true;
                }

                if (y == board.firstOccupiedRow)
                {
                    isSegment = true;
                    // The first line sits one row above the first occupied row.
                    index--;
                }

                if (isSegment)
                {
                    GameObject instance = Instantiate(m_linePrefab);

                    VectorHex hex = VectorHex.FromColumnRowCoordinates(0, index);
                    Vector2 point = board.GetLocalPosition(hex);

                    instance.transform.parent = transform;
                    // Places the instance in world space from the hex's board-local position plus
                    // the container position, then shifts it by the fixed offsets in local space.
                    instance.transform.position = (Vector3)(point + (Vector2)board.bubbleContainer.transform.position);

                    instance.transform.localPosition = instance.transform.localPosition + new Vector3(X_OFFSET, Y_OFFSET, 0);

                    m_Instances.Add(instance);
                }
            }
        }

        public void Clear()
        {
            if (m_Instances.Count > 0)
            {
                foreach (GameObject instance in m_Instances)
                {
                    Destroy(instance);
                }
            }

            m_Instances.Clear();
        }



        public int SegmentSize
        {
            get
            {
                return m_segmentSize;
            }

            set
            {
                m_segmentSize = value;
                Redraw();
            }
        }

        private void OnBoardSizeChanged(int col, int row)
        {
            Redraw();
        }
    }
}
