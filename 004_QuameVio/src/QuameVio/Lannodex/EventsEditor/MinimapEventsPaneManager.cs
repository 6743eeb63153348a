using System;
using System.Collections.Generic;
using QuameVio.MinimapEvent;
using UnityEngine;

namespace QuameVio.Lannodex.EventsEditor
{
	/// <summary>
	/// The events editor's minimap pane: InitializeData fetches the minimap event database of the
	/// content environment chosen in the CDN tool and lists its events. Events that have not
	/// started can be edited; any event can be deleted. Changes stay in the fetched copy.
	/// </summary>
	public class MinimapEventsPaneManager : MonoBehaviour
	{
		private const string DatabaseFileName = "MinimapEventDatabase.json";

		[SerializeField]
		private CDNEventsEditorTool m_cdnTool;

		[SerializeField]
		private MinimapEventItemView m_itemViewPrefab;

		[SerializeField]
		private Transform m_itemsParent;

		[SerializeField]
		private MinimapEventEditView m_editView;

		private readonly List<MinimapEventItemView> m_itemViews = new List<MinimapEventItemView>();
		private MinimapEventDatabase m_database;

		public void InitializeData()
		{
			// The edit view is closed before fetching, so no edit of the old copy stays open over
			// the new one.
			CloseEditView();
			m_cdnTool.GetTextFromFile(DatabaseFileName, HandleDatabaseText);
		}

		private void HandleDatabaseText(bool success, string text)
		{
			// On failure the earlier database and list stay as they were. Here text carries the
			// failure message.
			if (!success)
			{
				LogIt.Error(this, "Cannot fetch " + DatabaseFileName + ": " + text);
				return;
			}

			// Each fetch builds a new database, so changes made to the previous copy are dropped.
			m_database = ScriptableObject.CreateInstance<MinimapEventDatabase>();
			m_database.LoadFromJsonString(text);
			RefreshList();
		}

		private void RefreshList()
		{
			foreach (MinimapEventItemView itemView in m_itemViews)
			{
				Destroy(itemView.gameObject);
			}

			m_itemViews.Clear();
			foreach (MinimapEventCohort cohort in m_database.cohorts)
			{
				foreach (MinimapEventData eventData in cohort.minimapEvents)
				{
					MinimapEventItemView itemView = Instantiate(m_itemViewPrefab, m_itemsParent, false);
					// An event with no start time counts as not started and can be edited.
					bool hasStarted = eventData.parsedStartTime != null && eventData.parsedStartTime.Value <= DateTime.UtcNow;
					itemView.ViewModel = new MinimapEventItemViewModel(eventData, !hasStarted, OpenEditView, DeleteEvent);
					m_itemViews.Add(itemView);
				}
			}
		}

		private void OpenEditView(MinimapEventData eventData)
		{
			m_editView.ViewModel = new MinimapEventEditViewModel(eventData, SaveEvent, CloseEditView);
			m_editView.gameObject.SetActive(true);
		}

		private void SaveEvent(MinimapEventData eventData)
		{
			// Nothing is written out here. The list is rebuilt to show the fetched copy as it now
			// is.
			CloseEditView();
			RefreshList();
		}

		private void CloseEditView()
		{
			m_editView.gameObject.SetActive(false);
		}

		private void DeleteEvent(string eventId)
		{
			foreach (MinimapEventCohort cohort in m_database.cohorts)
			{
				// Every event with this id is removed from every cohort, so duplicates across
				// cohorts all go.
				cohort.minimapEvents.RemoveAll(eventData => eventData.ID == eventId);
			}

			RefreshList();
		}
	}
}
