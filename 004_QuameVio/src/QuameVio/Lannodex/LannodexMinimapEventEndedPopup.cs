/*
 * A popup that adds nothing to ClosePopup; the HUD and minimap view model open it when the event
 * expires.
 */
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex {
	public class LannodexMinimapEventEndedPopup : ClosePopup 
    {
       
	}	
}
