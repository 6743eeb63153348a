namespace QuameVio.Lannodex
{
	/// <summary>
	/// Where an NPC is unlocked: in the base game or in a seasonal event.
	/// </summary>
	public enum UnlockType
	{
		BASEGAME,
		SEASONALEVENT
	}
}
