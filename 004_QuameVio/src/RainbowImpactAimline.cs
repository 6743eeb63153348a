/*
 * Marks the landing cell and its six hex neighbours. Each neighbour that lies on the grid gets
 * empty or filled artwork according to whether the board reports a bubble in it. Neighbour
 * positions are written into a reused array so that drawing allocates nothing.
 */
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

public class RainbowImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;
    [SerializeField]
    private BubbleArtPoolable m_impactFilledArtwork;
    [SerializeField]
    private BubbleArtPoolable m_landingOnBoardArtwork;

    private IBubble[] m_preAllocatedBubbles;
    /// <summary>
    /// Six-slot array overwritten by GetNeighborsNonAlloc on every draw; it is sized once in the
    /// constructor.
    /// </summary>
    private VectorHex[] m_neighborIndices;

    public RainbowImpactAimline()
    {
        m_preAllocatedBubbles = new IBubble[5];
        // The array is created with six entries, one for each hex neighbour.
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
        // Fills m_neighborIndices in place with the landing cell's neighbours.
        VectorHex.GetNeighborsNonAlloc(impactBoardLocation, m_neighborIndices);

        // All six slots are visited; neighbours off the grid are dropped by the validity check
        // below.
        for (int i = 0; i < m_neighborIndices.Length; i++)
        {
            CheckAndCreateBubbleOverlay(m_neighborIndices[i], bubbleLauncher.board);
        }
    }

    private void CheckAndCreateBubbleOverlay(VectorHex checkPosition, IBoard board)
    {
        if (!board.IsValidGridPosition(checkPosition))
        {
            return;
        }

        // A count of zero or less means empty artwork; otherwise filled.
        int collisionCount = board.GetCellsNonAlloc(ref m_preAllocatedBubbles, checkPosition);
        CreateBubbleOverlayObject((collisionCount <= 0) ? m_impactEmptyArtwork : m_impactFilledArtwork, checkPosition,
            board);
    }

    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    { }
}
