using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// A level played from the level editor rather than from the map.
	/// </summary>
	public class TestGame : Game
	{
		/// <summary>
		/// levelFileName names the tested level's file; the level itself comes in lData.
		/// </summary>
		public void Init(string levelFileName, ILevelData lData, IPopupService popupService, LannodexGameplayHud hud)
		{
			Init(lData, popupService, hud);
		}
	}
}
