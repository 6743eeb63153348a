/*
 * Marks the landing cell, then walks left and right along its row. Each walk marks every cell
 * until it steps off the grid. A marked cell gets filled artwork if the board reports a bubble
 * there, and empty artwork otherwise. A counter caps each walk and logs an error if the cap is
 * reached.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

public class HorizontalZapImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;
    [SerializeField]
    private BubbleArtPoolable m_impactFilledArtwork;
    [SerializeField]
    private BubbleArtPoolable m_landingOnBoardArtwork;

    private IBubble[] m_preAllocatedBubbles = new IBubble[5];

    public HorizontalZapImpactAimline()
    { }

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        // Artwork on actual board location
        CreateBubbleOverlayObject(m_landingOnBoardArtwork, impactBoardLocation, bubbleLauncher.board);

        CheckBubblesAtSide(impactBoardLocation, VectorHex.Left, bubbleLauncher.board);
        CheckBubblesAtSide(impactBoardLocation, VectorHex.Right, bubbleLauncher.board);
    }

    /// <summary>
    /// Steps from startPosition by side repeatedly; the starting cell itself is never checked here.
    /// </summary>
    private void CheckBubblesAtSide(VectorHex startPosition, VectorHex side, IBoard board)
    {
        // Starts at 1 and rises after each checked cell, so after the 20th cell it reaches 21 and
        // the walk stops, at most 20 cells per side.
        int checkCount = 1;
        VectorHex checkPosition = startPosition + side;

        while (true)
        {
            // The first position off the grid ends the walk on that side.
            if (!board.IsValidGridPosition(checkPosition))
            {
                break;
            }

            // The position is split into column and row and rebuilt in the callee, which checks
            // validity again.
            CheckAndCreateBubbleOverlay(checkPosition.col, checkPosition.row, board);
            checkPosition += side;
            checkCount++;

            if (checkCount > 20)
            {
                LogIt.Error(this, "Why is this method iterating 20 times ? This should never happen");
                break;
            }
        }
    }

    private void CheckAndCreateBubbleOverlay(int column, int row, IBoard board)
    {
        // Rebuilds the hex position from its column and row before the grid check.
        VectorHex checkPosition = VectorHex.FromColumnRowCoordinates(column, row);

        if (!board.IsValidGridPosition(checkPosition))
        {
            return;
        }

        // Zero or fewer bubbles picks empty artwork; otherwise filled.
        int collisionCount = board.GetCellsNonAlloc(ref m_preAllocatedBubbles, checkPosition);
        CreateBubbleOverlayObject((collisionCount <= 0) ? m_impactEmptyArtwork : m_impactFilledArtwork, checkPosition,
            board);
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    { }
}
