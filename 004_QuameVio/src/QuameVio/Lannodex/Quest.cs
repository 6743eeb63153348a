using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A running quest: while begun it counts the QuestEventBus happenings of its quest type (for a
	/// decoration quest, only those of its decoration) into its saved status, between 0 and the goal.
	/// </summary>
	public class Quest
	{
		public event Action<Quest, int, int> ProgressChangeEvent;

		private readonly QuestStatus m_status;

		public Quest(QuestData questData, QuestStatus status)
		{
			this.questData = questData;
			m_status = status;
		}

		public QuestData questData { get; private set; }

		public int progress
		{
			get { return m_status.progress; }
		}

		public bool isCompleted
		{
			get { return progress >= questData.goalAmount; }
		}

		public void Begin()
		{
			QuestEventBus.EventPublished += HandleEventPublished;
		}

		public void End()
		{
			QuestEventBus.EventPublished -= HandleEventPublished;
		}

		private void HandleEventPublished(int id, int amount, string param)
		{
			if (id != (int)questData.questType)
				return;
			if (!string.IsNullOrEmpty(questData.decorationId) && param != questData.decorationId)
				return;

			int oldProgress = progress;
			m_status.progress = Mathf.Clamp(oldProgress + amount, 0, questData.goalAmount);
			if (m_status.progress != oldProgress)
			{
				ProgressChangeEvent?.Invoke(this, oldProgress, m_status.progress);
			}
		}
	}
}
