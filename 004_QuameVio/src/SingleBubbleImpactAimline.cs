/*
 * Shows a single marker, with empty artwork, on the landing cell, plus a debug line at the impact
 * point.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

public class SingleBubbleImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;

    public SingleBubbleImpactAimline()
    {
    }

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        // Vector2.down is (0,-1), so subtracting it draws a one-unit line upward from the impact
        // point; Debug.DrawLine draws only in the editor.
        Debug.DrawLine(impactWorldPoint, impactWorldPoint - Vector2.down, Color.blue);

        CreateBubbleOverlayObject(m_impactEmptyArtwork, impactBoardLocation, bubbleLauncher.board);            
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    {
    }
}
