/*
 * Builds a clickable button for every level on the map and sends each click to the map's level
 * info popup. Start runs a coroutine that asynchronously loads the maxLevel text asset and parses
 * its number, or uses 1000 when the asset is missing, then instantiates one prefab copy per level
 * under the parent. The buttons are kept in a list so OnDestroy can detach the click handler from
 * each one.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

public class DebugMapButtonGenerator : MonoBehaviour
{
	[SerializeField]
	private BaseMapLevelButton m_mapLevelButtonPrefab;

	[SerializeField]
	private Transform m_mapLevelButtonParent;

	[SerializeField]
	private MivilinMap m_map;

	private List<BaseMapLevelButton> m_levelButtons;

	void Start()
	{			
		StartCoroutine(GenerateMapButtonsRoutine());
	}

	IEnumerator GenerateMapButtonsRoutine()
	{
		m_levelButtons = new List<BaseMapLevelButton>();

		ResourceRequest request = Resources.LoadAsync<TextAsset>("LevelData/maxLevel");
		yield return request;

		TextAsset maxLevelAsset = request.asset as TextAsset;
		int maxLevel = maxLevelAsset != null ? int.Parse(maxLevelAsset.text) : 1000;

		int instantiatedCount = 0;
		for (int i = 1; i <= maxLevel; i++)
		{
			var button = Instantiate(m_mapLevelButtonPrefab, m_mapLevelButtonParent);
			
			button.name = "LevelButton-" + i;

			// Button names count from 1 but levelIndex counts from 0, so the fifth button is named
			// LevelButton-5 and has levelIndex 4.
			button.levelIndex = i - 1;
			button.locked = false;
			button.Init();

			button.ClickEvent -= HandleClickEvent;
			button.ClickEvent += HandleClickEvent;
			
			m_levelButtons.Add(button);

			instantiatedCount++;
		}
	}

	void OnDestroy()
	{
		if (m_levelButtons != null)
		{
			for (int i = 0; i < m_levelButtons.Count; i++)
			{
				m_levelButtons[i].ClickEvent -= HandleClickEvent;
			}
		}
	}

	private void HandleClickEvent(IMapLevelButton obj)
	{
		m_map.OpenLevelInfoPopup(obj.levelIndex);
	}
}
