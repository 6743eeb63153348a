/*
 * Marks a band of cells across the nine rows numbered below the landing row. Odd steps check two
 * cells, and even steps check three. The extra cell on odd steps sits on a side that depends on
 * whether the landing row is odd or even. The landing artwork is placed last, after every band
 * cell.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

public class SmurfetteSuperImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;
    [SerializeField]
    private BubbleArtPoolable m_impactFilledArtwork;
    [SerializeField]
    private BubbleArtPoolable m_landingOnBoardArtwork;

    private IBubble[] m_preAllocatedBubbles = new IBubble[5];

    public SmurfetteSuperImpactAimline()
    {}

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        // Odd landing rows give +1 and even rows give −1; in C# a negative odd row gives −1 from
        // %, so it also yields −1.
        int direction = (impactBoardLocation.row % 2 == 1) ? 1 : -1;

        // Artwork above bottom neighbors
        for (int rowNumber = 1; rowNumber <= 9; rowNumber++)
        {
            // Example: landing at column 5, row 10 gives direction −1. Step 1 checks row 9 at
            // columns 4 and 5, and step 2 checks row 8 at columns 4, 5 and 6.
            int row = impactBoardLocation.row - rowNumber;
            // Across nine steps this is five two-cell rows and four three-cell rows, up to 22
            // cells.
            if (rowNumber % 2 == 1)
            {
                CheckAndCreateBubbleOverlay(impactBoardLocation.col + direction, row, bubbleLauncher.board);
                CheckAndCreateBubbleOverlay(impactBoardLocation.col, row,          bubbleLauncher.board);
            }
            else
            {
                CheckAndCreateBubbleOverlay(impactBoardLocation.col - 1, row, bubbleLauncher.board);
                CheckAndCreateBubbleOverlay(impactBoardLocation.col,     row, bubbleLauncher.board);
                CheckAndCreateBubbleOverlay(impactBoardLocation.col + 1, row, bubbleLauncher.board);
            }
        }

        // Artwork on actual board location
        CreateBubbleOverlayObject(m_landingOnBoardArtwork, impactBoardLocation, bubbleLauncher.board);
    }

    private void CheckAndCreateBubbleOverlay(int column, int row, IBoard board)
    {
        // Builds the hex position from the column and row worked out above, then drops it if it is
        // off the grid.
        VectorHex checkPosition = VectorHex.FromColumnRowCoordinates(column, row);

        if (!board.IsValidGridPosition(checkPosition))
        {
            return;
        }

        // Zero or fewer bubbles selects empty artwork; otherwise filled.
        int collisionCount = board.GetCellsNonAlloc(ref m_preAllocatedBubbles, checkPosition);
        CreateBubbleOverlayObject((collisionCount <= 0) ? m_impactEmptyArtwork : m_impactFilledArtwork, checkPosition,
            board);
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    { }
}
