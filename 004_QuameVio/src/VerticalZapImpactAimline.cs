/*
 * Marks a narrow strip of cells across the nine rows numbered below the landing row. Odd steps
 * check two cells, the landing column and one beside it. Even steps check only the landing column.
 * The landing artwork is placed after the strip.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

public class VerticalZapImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;
    [SerializeField]
    private BubbleArtPoolable m_impactFilledArtwork;
    [SerializeField]
    private BubbleArtPoolable m_landingOnBoardArtwork;

    private IBubble[] m_preAllocatedBubbles = new IBubble[5];

    public VerticalZapImpactAimline()
    { }

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        // The side of the extra cell follows the landing row's parity: odd gives +1, even −1.
        int direction = (impactBoardLocation.row % 2 == 1) ? 1 : -1;

        for (int rowNumber = 1; rowNumber <= 9; rowNumber++)
        {
            // Example: landing at column 5, row 10 gives direction −1. Step 1 checks row 9 at
            // columns 4 and 5, and step 2 checks row 8 at column 5 only.
            int row = impactBoardLocation.row - rowNumber;

            // That adds up to five two-cell rows and four one-cell rows, at most 14 cells.
            if (rowNumber % 2 == 1)
            {
                CheckAndCreateBubbleOverlay(impactBoardLocation.col + direction, row, bubbleLauncher.board);
                CheckAndCreateBubbleOverlay(impactBoardLocation.col, row, bubbleLauncher.board);
            }
            else
            {
                CheckAndCreateBubbleOverlay(impactBoardLocation.col, row, bubbleLauncher.board);
            }
        }

        // Artwork on actual board location
        CreateBubbleOverlayObject(m_landingOnBoardArtwork, impactBoardLocation, bubbleLauncher.board);
    }

    private void CheckAndCreateBubbleOverlay(int column, int row, IBoard board)
    {
        // Column and row are turned back into a hex position before the grid check.
        VectorHex checkPosition = VectorHex.FromColumnRowCoordinates(column, row);

        if (!board.IsValidGridPosition(checkPosition))
        {
            return;
        }

        // A count of zero or less selects empty artwork; anything else selects filled.
        int collisionCount = board.GetCellsNonAlloc(ref m_preAllocatedBubbles, checkPosition);
        CreateBubbleOverlayObject((collisionCount <= 0) ? m_impactEmptyArtwork : m_impactFilledArtwork, checkPosition,
            board);
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    { }
}
