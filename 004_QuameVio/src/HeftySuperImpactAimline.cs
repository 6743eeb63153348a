/*
 * Marks the landing cell, then every other cell within hex range 2 of it. Cells outside the grid
 * are skipped. Each remaining cell gets empty or filled artwork depending on whether the board
 * reports a bubble there.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

public class HeftySuperImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;
    [SerializeField]
    private BubbleArtPoolable m_impactFilledArtwork;
    [SerializeField]
    private BubbleArtPoolable m_landingOnBoardArtwork;

    private IBubble[] m_preAllocatedBubbles = new IBubble[5];

    public HeftySuperImpactAimline()
    { }

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        // Artwork on actual board location
        CreateBubbleOverlayObject(m_landingOnBoardArtwork, impactBoardLocation, bubbleLauncher.board);

        // The loop below skips the landing cell, so this result can include the centre as well as
        // the surrounding ring cells.
        VectorHex[] neighbors = impactBoardLocation.GetInRange(2);

        for (int i = 0; i < neighbors.Length; i++)
        {
            // The landing cell already has landing artwork; without this skip it would get a
            // second marker on top.
            if(neighbors[i] == impactBoardLocation)
            {
                continue;
            }

            CheckAndCreateBubbleOverlay(neighbors[i], bubbleLauncher.board);
        }
    }

    private void CheckAndCreateBubbleOverlay(VectorHex checkPosition, IBoard board)
    {
        if (!board.IsValidGridPosition(checkPosition))
        {
            return;
        }

        // A count of zero or less picks empty artwork; otherwise filled.
        int collisionCount = board.GetCellsNonAlloc(ref m_preAllocatedBubbles, checkPosition);
        CreateBubbleOverlayObject((collisionCount <= 0) ? m_impactEmptyArtwork : m_impactFilledArtwork, checkPosition,
            board);
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    { }
}
