/*
 * Randomization modes with explicit values, their complements, and a contract to randomize and
 * normalize.
 */
namespace QuameVio.BubbleShooter
{
	public enum RandomMethod
	{
		each = 0,
		once = 1
	}

	public enum RandomComplementMethod
	{
		undefined = 0,
		notOnce = 1,
		notEach = 2
	}

	public interface IRandomizable
	{
		void Randomize();
		void Normalize();
	}
}
