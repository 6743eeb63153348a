/*
 * Previews a shot by marking its landing cell and the bubbles it would hit. The board's own
 * occupancy check cannot see a shot that has not landed yet. So the code sweeps a short segment
 * ending at the impact point through BounceSuperBubble.GetListOfAffectedObjects. It shares the
 * resulting list with the active bubble when that bubble is a BounceSuperBubble, and marks each
 * hit bubble's cell.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using System.Collections.Generic;

public class ClumsySuperImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;
    [SerializeField]
    private BubbleArtPoolable m_impactFilledArtwork;

    private IBubble[] m_preAllocatedBubbles = new IBubble[5];
    /// <summary>
    /// Hit buffer of 20 entries handed to GetListOfAffectedObjects so the sweep does not allocate
    /// one per draw.
    /// </summary>
    private RaycastHit2D[] m_results = new RaycastHit2D[20];

    public ClumsySuperImpactAimline()
    {}

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        CreateBubbleOverlayObject(m_impactEmptyArtwork, impactBoardLocation, bubbleLauncher.board);

        // Slightly hacky, but since we can't use the board's behavior of checking to see if there's a bubble here
        // while we're simulating the shot (since the bubble hasn't actually landed), we have to do it ourselves
        Vector2 direction = (aimLinePoints[aimLinePoints.Length - 1] - aimLinePoints[aimLinePoints.Length - 2]);
        // Uses the last two aim points, so the aim line needs at least two. For example, last
        // points (0,4) and (0,5) give direction (0,1), an adjustment of (0,0.5), and a start point
        // half a unit back along the path.
        Vector2 adjustment = direction.normalized * 0.5f;

        Vector2 startPosition = impactWorldPoint - adjustment;

        Vector2 endPosition = impactWorldPoint;
                
        // The adjustment is also passed, presumably as the sweep vector from startPosition to the
        // impact point.
        List<GameObject> results = BounceSuperBubble.GetListOfAffectedObjects(startPosition, endPosition, adjustment, bubbleLauncher.board, m_results);

        if (results != null && results.Count > 0)
        {
            var bounceSuperBubble = bubbleLauncher.bubbleQueue.activeBubble as BounceSuperBubble;
            if (bounceSuperBubble != null)
            {
                // The bubble receives this same list object, so drawing the preview also sets its
                // BubblesToPop.
                bounceSuperBubble.BubblesToPop = results;
            }

            for (int i = 0; i < results.Count; i++)
            {
                // Entries with no IBubble component get no marker.
                IBubble bubble = results[i].GetComponent<IBubble>();
                if (bubble != null)
                {
                    CheckAndCreateBubbleOverlay(bubble.Position, bubbleLauncher.board);
                }
            }
        }
    }

    private void CheckAndCreateBubbleOverlay(VectorHex checkPosition, IBoard board)
    {
        if (!board.IsValidGridPosition(checkPosition))
        {
            return;
        }

        // Same occupancy rule as the other aimlines: zero or less means empty artwork.
        int collisionCount = board.GetCellsNonAlloc(ref m_preAllocatedBubbles, checkPosition);
        CreateBubbleOverlayObject((collisionCount <= 0) ? m_impactEmptyArtwork : m_impactFilledArtwork, checkPosition,
            board);
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    { }
}
