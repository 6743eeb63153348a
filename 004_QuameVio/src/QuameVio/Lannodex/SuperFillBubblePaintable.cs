using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Level-editor brush for SuperFillBubble: it sets the fill amount on one that is already
    /// there, or paints a new one only over a colored bubble on layer 0.
    /// </summary>
    public class SuperFillBubblePaintable : BubbleShooter.LevelEditor.BubblePaintable
    {
        public int m_fillAmount;

        public override void OnClick(BubbleShooter.LevelEditor.LevelEditor levelEditor, BubbleShooter.VectorHex gridPosition)
        {
            // GetBubble returns a fresh instance, so every branch that does not place it must
            // destroy it.
            BubbleShooter.IBubble attemptedPaintBubble = GetBubble(levelEditor);
            
            //Locate theBubble that is potentially occupied by this Bubble type.
            BubbleShooter.IBubble locatedBubble = levelEditor.board.GetCell(gridPosition, attemptedPaintBubble.layer);
            // If a SuperFillBubble is already on its layer, only its fill amount changes and the
            // new instance is discarded.
            SuperFillBubble locatedBubbleAsStarFill = locatedBubble as SuperFillBubble;
            //If the bubble is occupied by a SuperFillBubble then set the bubble's fillAmount
            if (locatedBubbleAsStarFill != null)
            {
                Destroy(attemptedPaintBubble.gameObject);
                locatedBubbleAsStarFill.fillAmount = m_fillAmount;
                return;
            }

            //Locate the bubble on the normal layer
            BubbleShooter.IBubble normalLayerBubble = levelEditor.board.GetCell(gridPosition, 0);
            // Only a ColoredBubble on layer 0 can carry a fill bubble. Empty cells and other
            // bubble types are left unchanged.
            BubbleShooter.ColoredBubble normalLayerBubbleAsColored = normalLayerBubble as BubbleShooter.ColoredBubble;

            //Paint on bubble as normal
            if (normalLayerBubbleAsColored != null)
            {
                attemptedPaintBubble.Position = gridPosition;
                SetCell(levelEditor.board, gridPosition, attemptedPaintBubble);
                SuperFillBubble bubbleAsStarFill = attemptedPaintBubble as SuperFillBubble;
                // The fill amount is applied after SetCell, so the value ends up on the instance
                // that is actually on the board.
                bubbleAsStarFill.fillAmount = m_fillAmount;
            }
            else
            {
                //If the bubble is occupied by something that is not a bubble, do nothing
                Destroy(attemptedPaintBubble.gameObject);
            }
        }

        protected override void SetCell(BubbleShooter.IBoard board, BubbleShooter.VectorHex gridPosition, BubbleShooter.IBubble bubble)
        {
            // Clears whatever sits on layer 1 at this cell before placing the new bubble on its
            // own layer.
            RemoveBubble(board, gridPosition, 1);
            board.SetCell(gridPosition, bubble, bubble.layer);
        }
    }
}
