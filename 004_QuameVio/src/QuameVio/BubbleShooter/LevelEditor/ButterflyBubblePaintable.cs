/*
 * A level-editor paint tool that stacks a bubble tinted with the chosen color over a cell that
 * already holds a colored bubble. Clicks on cells without one change nothing. SetCell clears only
 * the new bubble's own layer, so the colored bubble underneath stays in place.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class ButterflyBubblePaintable : BubblePaintable
    {
        private const int bubbleLayer = 0;

        public BubbleColorMask color;

        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            // Only a colored bubble in layer 0 can host the painted bubble; an empty cell or any
            // other bubble type ends the click here.
            IBubble cellBubble = levelEditor.board.GetCell(gridPosition, bubbleLayer);
            ColoredBubble coloredBubble = cellBubble as ColoredBubble;
            if (coloredBubble == null)
            {
                return;
            }

            IBubble bubble = GetBubble(levelEditor);
            if (bubble == null)
            {
                return;
            }

            // color the bubble and apply it to the board!
            bubble.bubbleColorMask = color;
            SetCell(levelEditor.board, gridPosition, bubble);
        }

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
        {
            // Removal is limited to the layer the new bubble reports, so a bubble in another layer
            // of the same cell survives.
            RemoveBubble(board, gridPosition, bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }
    }
}
