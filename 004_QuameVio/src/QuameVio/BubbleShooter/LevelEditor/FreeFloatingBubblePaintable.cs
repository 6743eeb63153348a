/*
 * A level-editor brush that turns an existing colored bubble into a free-floating one, acting only
 * on cells that already hold a ColoredBubble.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public class FreeFloatingBubblePaintable : BubblePaintable
    {
        public override void OnClick (LevelEditor levelEditor, VectorHex gridPosition)
        {
            var board = levelEditor.board;
            var oldBubble = board.GetCell (gridPosition);
            var oldColorBubble = oldBubble as ColoredBubble;

            if(oldColorBubble == null) { return; }

            var bubble = GetBubble (levelEditor);
            if (bubble == null){ return;}

            SetCell (board, gridPosition, bubble);
        }

        /// <summary>
        /// If the target layer is occupied, the new bubble inherits the old bubble's color mask.
        /// When both are ColoredBubble it also copies the old bubble's randomization settings and
        /// calls Normalize. An empty layer takes the bubble exactly as GetBubble made it.
        /// </summary>
        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble) {
            var oldBubble = board.GetCell (gridPosition, bubble.layer);
            var oldColoredBubble = oldBubble as ColoredBubble;
            if (oldBubble != null) {
                bubble.bubbleColorMask = oldBubble.bubbleColorMask;
                var bubbleColoredBubble = bubble as ColoredBubble;
                if (bubbleColoredBubble != null && oldColoredBubble != null) {
                    bubbleColoredBubble.isRandomizable = oldColoredBubble.isRandomizable;
                    bubbleColoredBubble.colorRandomizer = oldColoredBubble.colorRandomizer;
                    bubbleColoredBubble.randomType = oldColoredBubble.randomType;
                    bubbleColoredBubble.isRandomComplement = oldColoredBubble.isRandomComplement;
                    bubbleColoredBubble.randomComplementMethod = oldColoredBubble.randomComplementMethod;
                    bubbleColoredBubble.Normalize();
                }

                // The old bubble is removed only after its settings have been copied, since they
                // are read from it.
                RemoveBubble (board, gridPosition, bubble.layer);
            }

            board.SetCell(gridPosition, bubble, bubble.layer);
        }
    }
}
