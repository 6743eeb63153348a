/*
 * Places a cover bubble in the level editor on top of an existing bubble. A click does nothing
 * unless layer 0 at that grid position holds a NormalColored bubble, and the cover then replaces
 * whatever sits on its own layer there.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class CoverBubblePaintable : BubblePaintable
    {
        #region Public API
        public CoverBubblePaintable()
        {
        }
        #endregion

        #region BubblePaintable interface
        public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
        {
            var mainCell = levelEditor.board.GetCell(gridPosition, 0); 
            if (mainCell == null || mainCell.bubbleType != QuameVio.Lannodex.BubbleType.NormalColored)
            {
                return;
            }
            IBubble cover = GetBubble(levelEditor);
            if (cover == null)
            {
                UnityEngine.Debug.LogError("Unable to get bubble type " + bubbleType);
                return;
            }
            SetCell(levelEditor.board, gridPosition, cover);
        }

        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
        {
            // Clears the cover's own layer at this position before setting it, so the bubble on
            // layer 0 below stays in place.
            RemoveBubble(board, gridPosition, bubble.layer);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }
        #endregion
    }
}
