using System;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Carries game happenings to the active quests: an id (a QuestType value, or an enum whose
	/// values are QuestType values), an amount, and an optional parameter such as an NPC id.
	/// </summary>
	public static class QuestEventBus
	{
		public static event Action<int, int, string> EventPublished;

		public static void Publish(int id, int amount, string param = null)
		{
			EventPublished?.Invoke(id, amount, param);
		}

		public static void Publish(Enum id, int amount, string param = null)
		{
			Publish(Convert.ToInt32(id), amount, param);
		}
	}
}
