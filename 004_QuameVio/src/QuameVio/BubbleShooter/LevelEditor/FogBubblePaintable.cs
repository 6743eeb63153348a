/*
 * A level-editor brush that lays fog over an existing colored bubble. A click does nothing unless
 * the cell holds a ColoredBubble and GetBubble returns a bubble.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public class FogBubblePaintable : BubblePaintable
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

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble) {
            // Only the fog's own layer is cleared, so the colored bubble underneath stays in
            // place.
            RemoveBubble (board, gridPosition, bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }

    }
}
