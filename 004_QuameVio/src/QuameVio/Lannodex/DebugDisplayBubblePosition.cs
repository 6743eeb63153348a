/*
 * Each frame writes the assigned bubble's column and row into a TextMesh as "(col, row)". It skips
 * the update if either reference is missing.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class DebugDisplayBubblePosition : MonoBehaviour
    {
        public BaseBubble bubble;

        public TextMesh text;

        void Update()
        {
            if (bubble != null && text != null)
            {
                text.text = "(" + bubble.col + ", " + bubble.row + ")";
            }
        }
    }
}
