/*
 * Contract for a shooter that exposes its SuperManager.
 */
namespace QuameVio.Lannodex
{
	public interface ISuperBubbleShooter
	{
		SuperManager super { get; }
	}
}
