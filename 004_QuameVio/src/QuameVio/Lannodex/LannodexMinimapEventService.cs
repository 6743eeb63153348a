/*
 * Keeps the saved state of the current minimap event in an IMinimapModel: level outcomes with
 * server timestamps, popup flags and event completion. Init stores the model and starts a
 * coroutine that polls MinimapEventManager until an event exists, then completes it if its rewards
 * were already given. CompleteCurrentEvent records the event id, clears the per-event fields,
 * saves and starts that coroutine again, so the check repeats for the next event. The service also
 * loads atlas files listed for a scene from local storage into TPackManager.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using QuameVio.MinimapEvent;
using System.Collections;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
	public class LannodexMinimapEventService : MonoBehaviour
	{
		/// <summary>
		/// Each Awake overwrites this, so it refers to the most recently awakened component.
		/// </summary>
		public static LannodexMinimapEventService Instance { get; private set; }
		public const string LEVEL_OUTCOME_WIN_KEY = "WIN";
		public const string LEVEL_OUTCOME_LOSE_KEY = "LOSE";

		void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Most other methods log and do nothing, or return a default, until this has set Model. A
		/// null argument leaves any earlier model in place.
		/// </summary>
		public void Init(IMinimapModel model)
		{
			if (model == null)
			{
				LogIt.Error(this, "null model");
				return;
			}

			Model = model;

			StartCoroutine(FinishActiveEventIfRewardsGivenAndCheckAgain());
		}

		IEnumerator FinishActiveEventIfRewardsGivenAndCheckAgain()
		{
			if (Model == null)
			{
				LogIt.Error(this, "Cannot do anything with a null Model.");
				yield return null;
			}

			MinimapEventData currentEvent = null;
			// If an event exists on the first check, the coroutine goes on within the same call;
			// otherwise it checks again every 15 seconds.
			while (currentEvent == null)
			{
				currentEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();

				if (currentEvent == null)
				{
					yield return new WaitForSeconds(15f);
				}
			}

			// When the rewards flag is off, the coroutine ends, and nothing checks again until
			// Init or CompleteCurrentEvent starts it.
			if (Model != null && Model.RewardsGivenForActiveEvent)
			{
				CompleteCurrentEvent();
			}
		}

		private IMinimapModel Model { get; set; }

		/// <summary>
		/// Requires Model to be set. The event id is recorded only if an event is found, but the
		/// per-event fields are reset and saved either way.
		/// </summary>
		public void CompleteCurrentEvent()
		{
			MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
			if (currentEvent == null)
			{
				LogIt.Error(this, "Expected a currentEvent to complete.");
			}
			else
			{
				Model.RecordEventIdAsComplete(currentEvent.ID);
			}

			Model.ActiveEventId = string.Empty;

			Model.FtuePopupShown = false;
			Model.LastLevelOutcome = string.Empty;
			// The outcome time is updated only when server time has been fetched; otherwise the
			// earlier timestamp stays.
			if (ServerTime.isServerTimeFetched)
			{
				Model.LastLevelOutcomeTime = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
			}

			Model.LevelNumberCompleted = 0;

			Model.RanOutOfTimePopupShown = false;
			Model.HasVisitedMinimapScene = false;
			Model.TimePlayerStartedEvent = DateTimeOffset.MinValue;
			Model.RewardsGivenForActiveEvent = false;

			Model.Save();

			// RewardsGivenForActiveEvent was just cleared, so an event found right away ends this
			// check without completing it again.
			StartCoroutine(FinishActiveEventIfRewardsGivenAndCheckAgain());
		}

		public string GetRewardIdForCurrentEvent()
		{
			MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
			// Null when there is no active or upcoming event.
			return currentEvent != null ? currentEvent.rewardDataId : null;
		}

		public int GetCurrentEventProgress()
		{
			// Returns 0 before Init, the same value a reset leaves.
			return Model != null ? Model.LevelNumberCompleted : 0;
		}

		/// <summary>
		/// Clears only the outcome; LevelNumberCompleted keeps its value.
		/// </summary>
		public void ResetLevelWinStatus()
		{
			if (Model == null)
			{
				LogIt.Error(this, "Cannot reset level win status. null model.");
				return;
			}

			Model.LastLevelOutcome = string.Empty;
			if (ServerTime.isServerTimeFetched)
			{
				Model.LastLevelOutcomeTime = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
			}
			Model.Save(false);
		}

		/// <summary>
		/// Winning level 3, for example, stores 3, so GetCurrentEventProgress then returns 3.
		/// </summary>
		public void RecordLevelWin(int levelNumberWon)
		{
			if (Model == null)
			{
				LogIt.Error(this, "Cannot RecordLevelWin with a null Model.");
				return;
			}

			Model.LevelNumberCompleted = levelNumberWon;
			Model.LastLevelOutcome = LEVEL_OUTCOME_WIN_KEY;
			if (ServerTime.isServerTimeFetched)
			{
				Model.LastLevelOutcomeTime = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
			}

			Model.Save();
		}

		/// <summary>
		/// Leaves LevelNumberCompleted unchanged, so progress survives a loss.
		/// </summary>
		public void RecordLevelLoss()
		{
			if (Model == null)
			{
				LogIt.Error(this, "null Model. Cannot RecordLevelLoss()");
				return;
			}

			Model.LastLevelOutcome = LEVEL_OUTCOME_LOSE_KEY;
			if (ServerTime.isServerTimeFetched)
			{
				Model.LastLevelOutcomeTime = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
			}

			Model.Save();
		}

		/// <summary>
		/// Unlike CompleteCurrentEvent, this keeps the event id and the rewards flag, and it marks
		/// the FTUE popup as shown instead of clearing it.
		/// </summary>
		public void ResetCurrentMinimapEvent()
		{
			if (Model == null)
			{
				LogIt.Error(this, "Model is null. Cannot ResetCurrentMinimapEvent");
				return;
			}

			Model.LevelNumberCompleted = 0;
		    Model.FtuePopupShown = true;
			Model.LastLevelOutcome = string.Empty;
			if (ServerTime.isServerTimeFetched)
			{
				Model.LastLevelOutcomeTime = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
			}

			Model.Save(false);
		}

		public void RewardsGivenToUser()
		{
		}

		public bool IsFtuePopupShown()
		{
			if (Model == null)
			{
				LogIt.Error(this, "null Model. IsFtuePopupShown will return false.");
				return false;
			}

		    return Model.FtuePopupShown;
		}

		public void SetFtuePopupShownToUserToTrue()
		{
			if (Model == null)
			{
				LogIt.Error(this, "null Model. We can't SetFtuePopupShownToUserToTrue.");
				return;
			}

		    Model.FtuePopupShown = true;
            Model.Save(false);
			return;
		}

		public bool IsTimeRunningOutPopupShown()
		{
		    if (Model == null)
		    {
		        LogIt.Error(this, "Unable to tell if IsTimeRunningOutPopupShown");
		        return false;
		    }
		    return Model.RanOutOfTimePopupShown;
		}

		/// <summary>
		/// Unlike the FTUE setter, this does not call Model.Save.
		/// </summary>
		public void SetTimeRunningOutPopupShownToTrue()
		{
		    if (Model == null)
		    {
		        LogIt.Error(this, "Cannot SetTimeRunningOutPopupShownToTrue. Null Model.");
		        return;
		    }
		    Model.RanOutOfTimePopupShown = true;
		}

		/// <summary>
		/// Meant to be yielded on before sceneName loads. It waits one frame, then loads each
		/// listed atlas in turn, finishing one before starting the next.
		/// </summary>
		public IEnumerator LoadAtlasesBeforeMinimapEvent(string sceneName)
		{
			yield return null;

			MinimapEventData currentEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
			if (currentEvent == null)
			{
				LogIt.Error(this, "null currentEvent");
				yield break;
			}

			List<string> files;
			// A scene with no entry, or with an empty list, loads nothing.
			currentEvent.loadFilesBeforeSceneLoad.TryGetValue(sceneName, out files);
			if (files != null && files.Count > 0)
			{
				for (int i = 0; i < files.Count; i++)
				{
					yield return DownloadAtlas(files[i]);
				}
			}
		}

		IEnumerator DownloadAtlas(string atlasName)
		{
			//	Download Atlas Image and Data to memory
			string fileUrl = string.Empty;
			fileUrl = "file://";
			string imageDownloadUrl = fileUrl + DownloadManager.Instance.GetLocalPath(atlasName + ".png");
			string dataDownloadUrl = fileUrl + DownloadManager.Instance.GetLocalPath(atlasName + ".txt");
			if (!string.IsNullOrEmpty(imageDownloadUrl) && !string.IsNullOrEmpty(dataDownloadUrl))
			{
				WWW wwwObject = new WWW(imageDownloadUrl);
				yield return wwwObject;

				Texture atlasImage = new Texture();
				string atlasData = string.Empty;
				// A failed read is logged and the atlas keeps its placeholder texture.
				if (wwwObject.error == null)
				{
					atlasImage = wwwObject.texture;
				}
				else
				{
					LogIt.Error(this, "Not able to download from url :" + imageDownloadUrl + " Error :" + wwwObject.error);
				}

				// Disposed before the variable is reused for the data request.
				wwwObject.Dispose();
				wwwObject = new WWW(dataDownloadUrl);
				yield return wwwObject;

				if (wwwObject.error == null)
				{
					atlasData = wwwObject.text;
				}
				else
				{
					LogIt.Error(this, "Not able to download from url :" + dataDownloadUrl + " Error :" + wwwObject.error);
				}

				wwwObject.Dispose();
				// Registration happens only when the data text is non-empty.
				if (atlasImage != null && !string.IsNullOrEmpty(atlasData))
				{
					TPackManager.load(atlasData, atlasImage, atlasName + ".png");
				}
			}
		}

	    public TimeSpan GetTimeSpent()
	    {
	        if (Model == null)
	        {
	            return new TimeSpan();
	        }
	        // Uses the device clock rather than server time. After CompleteCurrentEvent the start
	        // time is DateTimeOffset.MinValue, so this returns the span since year 1.
	        return DateTimeOffset.Now.UtcDateTime - Model.TimePlayerStartedEvent.UtcDateTime;
	    }

		////////////////////////////////////////
		////////////	Cheats
		////////////////////////////////////////

		[ContextMenu("Complete current event")]
		public void ContextCompleteCurrentEvent()
		{
			CompleteCurrentEvent();
		}

		/// <summary>
		/// Requires Model to be set. It completes the current event first, then clears the model's
		/// record of completed events.
		/// </summary>
		[ContextMenu("Reset all events in player data")]
		public void ResetEventsCheat()
		{
            CompleteCurrentEvent();
            Model.EditorCheatResetCompletedEvents();
		}
	}
}
