/*
 * A level-editor brush for freeze balls that acts only on cells already holding a ColoredBubble.
 */
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.LevelEditor;

namespace QuameVio.Lannodex
{
    public class FreezeBallPaintable : BubblePaintable
    {
        public override void OnClick (QuameVio.BubbleShooter.LevelEditor.LevelEditor levelEditor, VectorHex gridPosition)
        {
            var board = levelEditor.board;
            var oldBubble = board.GetCell (gridPosition);
            var oldColorBubble = oldBubble as ColoredBubble;

            if (oldColorBubble == null)
            {
                return;
            }

            var bubble = GetBubble (levelEditor);
            if (bubble == null){ return;}

            // A FreezeBallBubble is moved to layer 1 before placement; any other bubble GetBubble
            // returns keeps its own layer.
            var freezeBallBubble = bubble as FreezeBallBubble;
            if(freezeBallBubble != null)
            {
                // This sets FreezeBallBubble layer to 1, it's zero by default.
                freezeBallBubble.SetToFrontLayerForLevelEditor();
            }

            SetCell (board, gridPosition, bubble);
        }

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble) {

            // Only the bubble on the new bubble's layer is removed, so the colored bubble on layer
            // 0 stays under the freeze ball.
            RemoveBubble(board, gridPosition,bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }
    }
}
