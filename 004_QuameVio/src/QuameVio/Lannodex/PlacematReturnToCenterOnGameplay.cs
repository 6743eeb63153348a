/*
 * When the HUD manager raises its going-to-gameplay event, eases the scroll rect's horizontal and
 * vertical normalized positions toward 0.5 each frame until both are within 0.0001. A flag blocks
 * overlapping runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Centers a scrollrect when a gameplay navigation button is tapped from the collections screen
	/// </summary>
	public class PlacematReturnToCenterOnGameplay : MonoBehaviour
	{
		[SerializeField]
		private CollectionHudManager m_hudManager;

		[SerializeField]
		private ScrollRect m_scrollRect;

		private bool m_currentlyCentering;

		private void Awake()
		{
			m_currentlyCentering = false;
		}

		private void OnEnable()
		{
			m_hudManager.GoingToGameplayStarted += HandleGoingToGameplayStarted;
		}

		private void HandleGoingToGameplayStarted()
		{
			StartCoroutine(CenterRoutine());
		}

		private IEnumerator CenterRoutine()
		{
			// A second event during an active run is ignored, so two coroutines never drive the
			// positions at once.
			if (m_currentlyCentering)
			{
				yield break;
			}

			m_currentlyCentering = true;
			bool horizontalIsCentered = Mathf.Abs(m_scrollRect.horizontalNormalizedPosition - 0.5f) < 0.0001f;
			bool verticalIsCentered = Mathf.Abs(m_scrollRect.verticalNormalizedPosition - 0.5f) < 0.0001f;
			
			while (!horizontalIsCentered || !verticalIsCentered)
			{
				// Each frame closes 1.5 × deltaTime of the remaining gap: at 60 fps that is 2.5%,
				// so going from 0 to within 0.0001 of 0.5 takes about 336 frames, roughly 5.6
				// seconds.
				m_scrollRect.horizontalNormalizedPosition = Mathf.Lerp(m_scrollRect.horizontalNormalizedPosition, 0.5f, 1.5f * Time.deltaTime);
				m_scrollRect.verticalNormalizedPosition = Mathf.Lerp(m_scrollRect.verticalNormalizedPosition, 0.5f, 1.5f * Time.deltaTime);
				horizontalIsCentered = Mathf.Abs(m_scrollRect.horizontalNormalizedPosition - 0.5f) < 0.0001f;
				verticalIsCentered = Mathf.Abs(m_scrollRect.verticalNormalizedPosition - 0.5f) < 0.0001f;
				yield return null;
			}

			m_currentlyCentering = false;
		}

		private void OnDisable()
		{
			// Disabling stops the coroutine, so the flag is reset here or later events would
			// always be ignored.
			m_currentlyCentering = false;
			if (m_hudManager != null)
			{
				m_hudManager.GoingToGameplayStarted -= HandleGoingToGameplayStarted;
			}
		}
	}
}
