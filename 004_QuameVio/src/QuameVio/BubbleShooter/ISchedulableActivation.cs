/*
 * Contract for objects that accept an activation request delayed by a float amount.
 */
namespace QuameVio.BubbleShooter
{
	public interface ISchedulableActivation
	{
		void ScheduleActivate(float delay);
	}
}
