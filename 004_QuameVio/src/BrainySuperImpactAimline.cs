/*
 * Marks the landing cell, then fans four rows of four cells upward from it. The two left cells
 * drift up-left and the two right cells drift up-right, so the pattern widens row by row. Each
 * in-grid cell gets empty or filled artwork depending on whether the board reports any bubble
 * there.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

public class BrainySuperImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;
    [SerializeField]
    private BubbleArtPoolable m_impactFilledArtwork;
    [SerializeField]
    private BubbleArtPoolable m_landingOnBoardArtwork;

    /// <summary>
    /// Scratch buffer passed by ref to GetCellsNonAlloc; only the returned count is used here.
    /// </summary>
    private IBubble[] m_preAllocatedBubbles;
    private VectorHex[] m_neighborIndices;

    public BrainySuperImpactAimline()
    {
        m_preAllocatedBubbles = new IBubble[5];
        m_neighborIndices = new VectorHex[]
        {
            new VectorHex(), new VectorHex(), new VectorHex(),
            new VectorHex(), new VectorHex(), new VectorHex()
        };
    }

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        // Artwork on actual board location
        CreateBubbleOverlayObject(m_landingOnBoardArtwork, impactBoardLocation, bubbleLauncher.board);

        // Keeps the four positions of the current row, and later rows build on them, so it must
        // persist across loop iterations.
        VectorHex[] rowNeighborsCheck = new VectorHex[4];

        // Up to 16 cells are checked in all: four per row over four rows.
        for (int rowNumber = 1; rowNumber <= 4; rowNumber++)
        {
            if (rowNumber == 1)
            {
                // Row 1 seeds the pattern: two cells up-left of the landing cell, one of them a
                // further step left, and two cells up-right, one a further step right.
                rowNeighborsCheck[0] = impactBoardLocation + VectorHex.UpLeft + VectorHex.Left;
                rowNeighborsCheck[1] = impactBoardLocation + VectorHex.UpLeft;
                rowNeighborsCheck[2] = impactBoardLocation + VectorHex.UpRight;
                rowNeighborsCheck[3] = impactBoardLocation + VectorHex.UpRight + VectorHex.Right;
            }
            else if (rowNumber > 1 && rowNumber <= 4)
            {
                // Each later row moves the left pair one more step up-left and the right pair one
                // step up-right; by row 4 the outermost left cell is landing + 4×UpLeft + Left.
                rowNeighborsCheck[0] += VectorHex.UpLeft;
                rowNeighborsCheck[1] += VectorHex.UpLeft;
                rowNeighborsCheck[2] += VectorHex.UpRight;
                rowNeighborsCheck[3] += VectorHex.UpRight;
            }
            else
            {
                LogIt.Error(this, "Unexpected rowNumber " + rowNumber);
            }

            for (int i = 0; i < rowNeighborsCheck.Length; i++)
            {
                CheckAndCreateBubbleOverlay(rowNeighborsCheck[i], bubbleLauncher.board);
            }
        }
    }

    private void CheckAndCreateBubbleOverlay(VectorHex checkPosition, IBoard board)
    {
        // Positions off the grid are skipped and get no marker.
        if (!board.IsValidGridPosition(checkPosition))
        {
            return;
        }

        // A count of zero or less selects empty artwork; anything higher selects filled artwork.
        int collisionCount = board.GetCellsNonAlloc(ref m_preAllocatedBubbles, checkPosition);
        CreateBubbleOverlayObject((collisionCount <= 0) ? m_impactEmptyArtwork : m_impactFilledArtwork, checkPosition,
            board);
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    { }
}
