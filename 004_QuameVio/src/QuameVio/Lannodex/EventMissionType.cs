/*
 * Kinds of event mission: popping bubbles, using a super, and winning levels.
 */
namespace QuameVio.Lannodex
{
  public enum EventMissionType
  {
    PopBubbles,
    UseSuper,
    WinLevels
  }
}
