using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>
/// Marks every bubble the colour-clear booster would pop if the shot lands at this cell.
/// </summary>
public class ColorClearBoosterImpactAimline : BaseImpactAimline
{
    [SerializeField]
    private BubbleArtPoolable m_impactEmptyArtwork;
    [SerializeField]
    private BubbleArtPoolable m_impactFilledArtwork;
    [SerializeField]
    private BubbleArtPoolable m_landingOnBoardArtwork;

    private BubbleShooter m_bubbleShooter;
    private ColorClearBoosterBubbleManager m_colorClearBoosterManager;

    public ColorClearBoosterImpactAimline()
    { }

    private void Start()
    { 
        // Looked up once in Start; the first ColorClearBoosterBubbleManager found in the
        // collection is the one used.
        m_bubbleShooter = FindObjectOfType<BubbleShooter>();
        foreach (IBubbleManager bubbleManager in m_bubbleShooter.BubbleManagerCollection)
        {
            ColorClearBoosterBubbleManager colorClearBoosterBubbleManager = bubbleManager as ColorClearBoosterBubbleManager;
            if (colorClearBoosterBubbleManager != null)
            {
                m_colorClearBoosterManager = colorClearBoosterBubbleManager;
                break;
            }
        }
    }

    protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, VectorHex impactBoardLocation)
    {
        // Artwork on actual board location
        CreateBubbleOverlayObject(m_landingOnBoardArtwork, impactBoardLocation, bubbleLauncher.board);

	    if(m_colorClearBoosterManager != null) // If for some reason the Color Clear booster manager cannot be found, we'll just not do any overlay to avoid errors. However this should never happen.
	    {
	        // When no bubble sits at layer 0 of the landing cell, no recalculation happens, and
	        // the loop below reads whatever bubblesToPop already holds.
	        IBubble bubble = bubbleLauncher.board.GetCell(impactBoardLocation, 0);

	        if (bubble != null)
	        {
	            m_colorClearBoosterManager.CalculateBubblesToPop(bubble, bubbleLauncher.board);
	        }
	      
	        if (m_colorClearBoosterManager.bubblesToPop.Count > 0) // Should the Color Clear booster has already been used, CalculateBubblesToPop() will return an empty list.
	        {
	            for (int i = 0; i < m_colorClearBoosterManager.bubblesToPop.Count; i++) // For all bubbles in the list of bubbles that will be popped on Color Clear...
	            {
	                // Layer 1 is checked separately so that a fog bubble covering a target leaves
	                // it without an overlay.
	                IBubble foundBubble = bubbleLauncher.board.GetCell(m_colorClearBoosterManager.bubblesToPop[i].bubble.Position, 1);
	                if(!(foundBubble is FogBubble)) // ...we check if they are Fog Bubble, and we do not do a Impact Aimline for Fog Bubbles.
	                {
	                    CreateBubbleOverlayObject(m_impactFilledArtwork, m_colorClearBoosterManager.bubblesToPop[i].bubble.Position, bubbleLauncher.board);
	                }
	            }
	        }
	    }
    }
            
    protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
    { }
}
