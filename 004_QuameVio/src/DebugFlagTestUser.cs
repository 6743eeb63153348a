/*
 * Enables a button that flags the current player as a tester once save syncing, Facebook and game
 * constants are ready; pressing it saves the flag and sends a userStats analytics event.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class DebugFlagTestUser : MonoBehaviour
{
	[SerializeField] 
	private Button m_flagUserTester;

	private void Start()
	{
		StartCoroutine(WaitForDataInitCoroutine());
	}

	private IEnumerator WaitForDataInitCoroutine()
	{
		const float gameConstantsTimeout = 3f;
		float elapsedTime = 0f;

		// && binds tighter than ||, so the three-second timeout only limits the wait for game
		// constants, while syncing and Facebook initialisation are waited on indefinitely.
		while (SmurfsSaveService.Instance.isSyncingPlayerData || !FbService.instance.IsInitialized || !GameConstants.ConstantsLoaded && elapsedTime < gameConstantsTimeout)
		{
			yield return null;
			elapsedTime += Time.deltaTime;
		}

		m_flagUserTester.interactable = false;

		if (SmurfsSaveService.Instance.playerData != null)
		{
			m_flagUserTester.interactable = !SmurfsSaveService.Instance.playerData.isTester;
		}	
	}

	public void OnButtonPressed()
	{
		m_flagUserTester.interactable = false;
		SmurfsSaveService.Instance.playerData.isTester = true;
		SmurfsSaveService.Instance.Save();

		Dictionary<string, object> statsData =
			new Dictionary<string, object>
			{
				{"isTester", true}
			};

		Sony.Analytics.Custom_Event("userStats", statsData);
	}
}
