/*
 * Points in a seasonal event level at which a trigger can fire; STARTED is 0.
 */
namespace QuameVio.Lannodex
{
	public enum SeasonalEventTrigger
	{
		STARTED,
		PAYWIN,
		WIN,
		FAIL
	}
}
