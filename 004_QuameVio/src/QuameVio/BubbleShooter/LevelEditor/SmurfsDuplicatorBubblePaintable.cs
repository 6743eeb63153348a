/*
 * Level editor painting for the duplicator bubble. Before the new bubble is placed, any bubble on
 * the front or back layer at the target cell is removed from the board and its GameObject
 * destroyed. The cell then holds only the painted bubble, which always goes on the front layer.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class SmurfsDuplicatorBubblePaintable : BubblePaintable
    {
        protected override void SetCell(IBoard board, VectorHex gridPosition, IBubble bubble)
        {
            IBubble bubble2 = board.GetCell(gridPosition, (int)BubbleLayers.front);
            if (bubble2 != null)
            {
                board.RemoveCell(gridPosition, (int)BubbleLayers.front);
                UnityEngine.Object.Destroy(bubble2.gameObject);
            }

            bubble2 = board.GetCell(gridPosition, (int)BubbleLayers.back);
            if (bubble2 != null)
            {
                board.RemoveCell(gridPosition, (int)BubbleLayers.back);
                UnityEngine.Object.Destroy(bubble2.gameObject);
            }

            Debug.Log("Setting " + bubble.GetType() + " to layer " + bubble.layer);
            board.SetCell(gridPosition, bubble, (int)BubbleLayers.front);
        }
    }
}
