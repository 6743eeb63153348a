using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The outline text effect whose effectColor the HUD counters switch.
	/// </summary>
	public class BetterOutline : Outline
	{
	}
}
