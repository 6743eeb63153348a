namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Marker interface. All player data needs to implement this.
	/// </summary>
	public interface IPlayerData
	{
		/// <summary>
		/// Read-only string; every player data type must supply it.
		/// </summary>
		string version { get; }
	}
}
