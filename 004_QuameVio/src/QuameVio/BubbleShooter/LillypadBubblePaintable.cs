/*
 * Lets the level editor place a lily pad, which covers two neighboring cells: the clicked anchor
 * and the cell in the chosen orientation. OnClick first checks both cells and creates nothing
 * unless both pass. It then writes a LillyPadBubble at the anchor and a LillyPadDummyBubble at the
 * neighbor, with the dummy facing back so each half can find the other.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;

namespace QuameVio.BubbleShooter
{
    namespace LevelEditor
    {
        public class LillypadBubblePaintable : BubblePaintable
        {
            /// <summary>
            /// Direction from the anchor to the second cell; it also drives the pad's art rotation.
            /// </summary>
            [SerializeField] 
            private LillyPadOrientation m_orientation;
            
            /// <summary>
            /// Type id passed to GetBubble for the second half.
            /// </summary>
            [SerializeField]
            private int m_lillyPadDummyBubbleType = BubbleType.LillyPadBubbleDummy;
            
            public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
            {
                // Anchor first, then the neighbor; for example, orientation right at p gives [p, p
                // + Right].
                VectorHex[] positions = LillyPadBubble.GetOccupiedPositions(gridPosition, m_orientation);
                bool canPlace = true;
                foreach (VectorHex position in positions)
                {
                    // A pad that would hang off the board is rejected before any bubble is
                    // created.
                    if (!levelEditor.board.IsValidGridPosition(position))
                    {
                        canPlace = false;
                        break;
                    }

                    var prevBubbles = levelEditor.board.GetCells(position);
                    if (prevBubbles == null || prevBubbles.Count == 0)
                    {
                        // the cell doesn't have a bubble, so no worries.
                        continue;
                    }

                    if (prevBubbles.Count > 1)
                    {
                        // the cell has 2 bubbles, means for sure there is non colored bubble there, exit
                        canPlace = false;
                        break;
                    }

                    if (prevBubbles[0].bubbleType != BubbleType.NormalColored)
                    {
                        // the bubble is not a basic colored bubble, exit
                        canPlace = false;
                        break;
                    }
                }

                if (canPlace)
                {
                    // Orientation is set before SetCell; its setter rotates the art when the value
                    // changes.
                    LillyPadBubble lillyPadBubble = GetBubble(levelEditor) as LillyPadBubble;
                    lillyPadBubble.orientation = m_orientation;
                    // put the lilly pad bubble
                    levelEditor.board.SetCell(gridPosition, lillyPadBubble, lillyPadBubble.layer);

                    // put the dummy bubble
                    LillyPadDummyBubble lillyPadDummyBubble = GetBubble(levelEditor, m_lillyPadDummyBubbleType) as LillyPadDummyBubble;
                    // Reversed so the dummy's own direction points back at the anchor: a pad
                    // facing right gets a dummy one cell to the right, facing left.
                    lillyPadDummyBubble.orientation = LillyPadBubble.GetReversedOrientation(m_orientation);
                    VectorHex dummyBubblePosition = LillyPadBubble.GetConnectedPosition(gridPosition, m_orientation);
                    levelEditor.board.SetCell(dummyBubblePosition, lillyPadDummyBubble, lillyPadDummyBubble.layer);
                }
            }
        }
    }
}
