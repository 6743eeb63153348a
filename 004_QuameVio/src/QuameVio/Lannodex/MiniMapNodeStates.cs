namespace QuameVio.Lannodex
{
	/// <summary>
	/// The "NodeState" values of the minimap node animator.
	/// </summary>
	public enum MiniMapNodeStates
	{
		Grey,
		Rainbow,
		RainbowBlinking,
		OrangeBlinking
	}
}
