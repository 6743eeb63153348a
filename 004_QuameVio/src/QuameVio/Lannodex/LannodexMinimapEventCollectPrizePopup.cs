/*
 * A popup that adds nothing to ClosePopup; the minimap view model opens it once every level is
 * won.
 */
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	public class LannodexMinimapEventCollectPrizePopup : ClosePopup  
    {
       
	}	
}
