/*
 * Level-editor brush that paints a bubble only onto cells whose layer-0 occupant is a
 * ColoredBubble. OnClick checks that cell, fetches the brush bubble with GetBubble, and stops if
 * either is missing. SetCell then replaces whatever sits on the painted bubble's own layer, so the
 * ColoredBubble underneath is kept.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    using UnityEngine;

    public class LannodexMagicMirrorPaintable : BubblePaintable
    {
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            IBubble bubble = levelEditor.board.GetCell(gridPosition, 0);

            // Limit to painting on top of ColoredBubbles
            ColoredBubble coloredBubble = bubble as ColoredBubble;
            if (coloredBubble == null)
            {
                return;
            }

            IBubble paintBubble = GetBubble(levelEditor);
            if (paintBubble == null)
            {
                return;
            }

            SetCell(levelEditor.board, gridPosition, paintBubble);
        }

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
        {
            IBubble oldBubble = board.GetCell(gridPosition, bubble.layer);
            if (oldBubble != null)
            {
                // The old occupant is unregistered from the board before its GameObject is
                // destroyed, so the board is not left holding it.
                board.RemoveCell(gridPosition, bubble.layer);
                Object.Destroy(oldBubble.gameObject);
            }

            board.SetCell(gridPosition, bubble, bubble.layer);
        }
    }
}
