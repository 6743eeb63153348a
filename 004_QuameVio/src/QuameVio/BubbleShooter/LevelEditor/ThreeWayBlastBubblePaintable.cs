using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    /// <summary>
    /// Editor brush that places a ThreeWayBlastBubble, or reconfigures one already in the cell,
    /// with the serialized index and direction.
    /// </summary>
    public class ThreeWayBlastBubblePaintable : BubblePaintable
    {
        [SerializeField] private int m_blastIndex = 0;
        /// <summary>
        /// A value of 0 reaches the RotationDirection setter, which turns it into 1.
        /// </summary>
        [SerializeField] private int m_rotationDirection = 0;

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            IBubble attemptedPaintBubble = GetBubble(levelEditor);

            IBubble occupiedBubble = levelEditor.board.GetCell(gridPosition, attemptedPaintBubble.layer);

            // Same type already present: only its settings are overwritten, so its board position
            // and state are kept.
            if (occupiedBubble != null
                && occupiedBubble.bubbleType == attemptedPaintBubble.bubbleType)
            {
                //If we already have the color, simply rotate it.

                // If the bubble we want to paint is the same type as the bubble we want to replace, 
                // just update the blastIndex, don't redraw the bubble. 
                Destroy(attemptedPaintBubble.gameObject);
                var bubbleAsThreeWay = occupiedBubble as QuameVio.Lannodex.ThreeWayBlastBubble;

                if (bubbleAsThreeWay == null)
                {
                    Debug.LogError("How did we get a matching bubble but it's not a ThreeWayBlastBubble?");
                    return;
                }

                bubbleAsThreeWay.BlastIndex = m_blastIndex;
                bubbleAsThreeWay.RotationDirection = m_rotationDirection;
                // UpdateTheArt must run after both values are set, because it may wrap BlastIndex
                // based on the direction.
                bubbleAsThreeWay.UpdateTheArt();
            }
            else
            {
                // when they don't match or there is no bubble at that position, 
                // we can paint the new one and update the block index. 
                SetCell(levelEditor.board, gridPosition, attemptedPaintBubble);
                var bubbleAsThreeWay = attemptedPaintBubble as QuameVio.Lannodex.ThreeWayBlastBubble;

                if (bubbleAsThreeWay == null)
                {
                    Debug.LogError("How are we trying to put down something that is not a ThreeWayBlastBubble?");
                    return;
                }

                bubbleAsThreeWay.BlastIndex = m_blastIndex;
                bubbleAsThreeWay.RotationDirection = m_rotationDirection;
                bubbleAsThreeWay.UpdateTheArt();
            }
        }
    }
}
