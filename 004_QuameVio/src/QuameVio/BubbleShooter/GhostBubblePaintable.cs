/*
 * Lets the level editor paint ghost bubbles onto an overlay layer of the board. A click does one
 * of three things. It re-applies the invisibility setting to a same-type bubble already in that
 * cell. It places a new ghost over a plain colored bubble. Or it discards the new instance when
 * layer 0 holds anything else. The overridden SetCell clears a slot before writing.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    namespace LevelEditor
    {
        public class GhostBubblePaintable : BubblePaintable
        {
            /// <summary>
            /// Copied onto IsInvisible whenever a ghost is placed or re-clicked, so one paintable
            /// yields either visible or invisible ghosts.
            /// </summary>
            [SerializeField]
            private bool m_startInvisible = false;

            public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
            {
                // A fresh instance is made before any checks; each branch that doesn't place it
                // destroys it, so no stray object stays in the scene.
                IBubble bubble = GetBubble(levelEditor);
                IBubble prevBubble = levelEditor.board.GetCell(gridPosition, bubble.layer);
                
                // An existing same-type bubble on that layer is kept and only its setting updated,
                // so clicking again edits rather than stacks.
                if (prevBubble != null && prevBubble.bubbleType == bubble.bubbleType)
                {
                    Object.Destroy(bubble.gameObject);
                    QuameVio.Lannodex.GhostBubble ghostPrevBubble = prevBubble as QuameVio.Lannodex.GhostBubble;
                    if (ghostPrevBubble == null)
                    {
                        Debug.LogError("How did we get a matching bubble but it's not a PrimeExplodeBubble?");
                        return;
                    }
                    
                    ghostPrevBubble.IsInvisible = m_startInvisible;
                }
                else
                {    
                    // this is to make sure we don't replace a dummy type basic bubble cell
                    IBubble basicColoredBubble = levelEditor.board.GetCell(gridPosition, 0);
                    // Only a ColoredBubble on layer 0 qualifies; an empty cell fails this test
                    // too, so a ghost is never placed on nothing.
                    if (basicColoredBubble is ColoredBubble)
                    {
                        bubble.Position = gridPosition; 
                        SetCell(levelEditor.board, gridPosition, bubble);
                        QuameVio.Lannodex.GhostBubble ghostNewBubble = bubble as QuameVio.Lannodex.GhostBubble;
                        if (ghostNewBubble == null)
                        {
                            Debug.LogError("How are we trying to put down something that is not a PrimeExplodeBubble?");
                        }
                        else
                        {
                            ghostNewBubble.IsInvisible = m_startInvisible;
                        }
                    }
                    else
                    {
                        LogIt.Warn(this, "Cannot place a Ghost bubble on a non basic colored bubble. It only goes on basic colored bubbles.");
                        Object.Destroy(bubble.gameObject);
                    }
                    
                }
            }

            protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
            {
                // RemoveBubble is called with 1 at this cell before the ghost is written on its
                // own layer, so the write lands in a cleared slot.
                RemoveBubble(board, gridPosition, 1);
                board.SetCell(gridPosition, bubble, bubble.layer);
            }
        }
    }
}
