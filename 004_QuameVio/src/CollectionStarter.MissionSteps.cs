using System.Collections;
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>
/// The mission steps of the collection start, shown through the main mission HUD; each Show
/// routine ends when the HUD reports its popup closed.
/// </summary>
public partial class CollectionStarter
{
	[SerializeField]
	private MainMissionHud m_mainMissionHud;

	private bool m_missionPopupClosed;

	private static MissionService missionService
	{
		get { return MissionService.Instance; }
	}

	/// <summary>
	/// The current mission counts as in progress once it has been accepted.
	/// </summary>
	private bool GetMainMissionIsInProgress()
	{
		MissionInfo missionInfo = missionService.GetCurrentMissionInfo();
		return missionInfo != null && missionInfo.missionId == SmurfsSaveService.Instance.playerData.currentMissionId;
	}

	private bool GetItemsWereJustCollected()
	{
		return missionService.GetItemsWereJustCollected();
	}

	private bool GetAllItemsWereJustCollected()
	{
		return missionService.GetAllItemsAreCollected();
	}

	private IEnumerator ShowItemMissionProgress()
	{
		return WaitForMissionPopup(() => m_mainMissionHud.OpenMissionProgressPopup());
	}

	private IEnumerator ShowFindSmurfPopup()
	{
		return WaitForMissionPopup(m_mainMissionHud.HandleMissionHudClicked);
	}

	/// <summary>
	/// The new mission is accepted once its popup closes.
	/// </summary>
	private IEnumerator ShowNewMainMissionPopup()
	{
		MissionInfo missionInfo = missionService.GetCurrentMissionInfo();
		if (missionInfo == null)
		{
			yield break;
		}

		yield return WaitForMissionPopup(() => m_mainMissionHud.OpenMissionProgressPopup());
		missionService.AcceptMission(missionInfo.missionId);
	}

	private IEnumerator WaitForMissionPopup(System.Action openPopup)
	{
		m_missionPopupClosed = false;
		m_mainMissionHud.MissionPopupClosed += HandleMissionPopupClosed;
		openPopup();
		while (!m_missionPopupClosed)
		{
			yield return null;
		}

		m_mainMissionHud.MissionPopupClosed -= HandleMissionPopupClosed;
	}

	private void HandleMissionPopupClosed()
	{
		m_missionPopupClosed = true;
	}
}
