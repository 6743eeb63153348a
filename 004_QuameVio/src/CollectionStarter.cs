using UnityEngine;

public partial class CollectionStarter : MonoBehaviour
{
	public void Start()
	{
		StartCoroutine(CollectionStartRoutine());
	}

	/// <summary>
	/// Popups run strictly one after another: each step waits for the previous coroutine to finish
	/// before the next begins.
	/// </summary>
	private System.Collections.IEnumerator CollectionStartRoutine()
	{
		// if first part of mission is in progress
		if (GetMainMissionIsInProgress())
		{
			// if items were just collected
			if (GetItemsWereJustCollected())
			{
				// show mission progress
				yield return StartCoroutine(ShowItemMissionProgress());

				// show find smurf popup if this mission has all of the collected items
				if (GetAllItemsWereJustCollected())
				{
					yield return StartCoroutine(ShowFindSmurfPopup());
				}
			}
		}
		// if smurf was just found
		else
		{
			// Reached whenever the main mission is not in progress, regardless of collected items.
			yield return StartCoroutine(ShowNewMainMissionPopup());
		}
		
	}
}
