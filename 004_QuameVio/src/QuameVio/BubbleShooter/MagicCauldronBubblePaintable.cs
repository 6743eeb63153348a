/*
 * Paints magic cauldron bubbles in the level editor and pushes the serialized radius and active
 * flag onto them. Clicking a cell that already holds this type updates that bubble in place. Any
 * other click creates a new one and writes it into the cell.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    namespace LevelEditor
    {
        public class MagicCauldronBubblePaintable : BubblePaintable
        {
            [SerializeField]
            [Header("Magic Cauldron Bubble")]
            private bool m_isActive = false;
        
            [SerializeField]
            private int m_cauldronRadius = 1;
        
            public override void OnClick(LevelEditor levelEditor, VectorHex gridPosition)
            {
                // The prefab is read only to learn which layer this type uses, so the existing
                // bubble can be looked up without spawning one.
                GameObject bubblePrefab = levelEditor.bubbleDatabase.GetBubblePrefab(bubbleType);
                IBubble bubble = levelEditor.board.GetCell(gridPosition, bubblePrefab.layer);
                if (bubble != null && bubble.bubbleType == bubbleType)
                {
                    QuameVio.Lannodex.LannodexMagicCauldronBubble magicCauldronBubble = bubble as QuameVio.Lannodex.LannodexMagicCauldronBubble;
                    // A same-type bubble that isn't a LannodexMagicCauldronBubble is left
                    // unchanged.
                    if (magicCauldronBubble != null)
                    {
                        magicCauldronBubble.UpdateAttributes(m_cauldronRadius, m_isActive);
                    }
                }
                else
                {
                    IBubble newBubble = GetBubble(levelEditor);
                    SetCell(levelEditor.board, gridPosition, newBubble);
                    QuameVio.Lannodex.LannodexMagicCauldronBubble magicCauldronBubble = newBubble as QuameVio.Lannodex.LannodexMagicCauldronBubble;
                    // If the new instance isn't a LannodexMagicCauldronBubble it is still placed,
                    // just without attributes.
                    if (magicCauldronBubble != null)
                    {
                        magicCauldronBubble.UpdateAttributes(m_cauldronRadius, m_isActive);
                    }
                }
            }
        }
    }
}
