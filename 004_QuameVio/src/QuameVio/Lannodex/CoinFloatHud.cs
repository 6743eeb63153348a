using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Floats a "+amount" marker from where currency was won to its counter; when it lands,
	/// CoinFloatUpdate passes on the new total for the counter to show.
	/// </summary>
	public class CoinFloatHud : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_floaterPrefab;

		[SerializeField]
		private float m_floatDuration = 0.75f;

		public event Action<int> CoinFloatUpdate;

		public void StartFloat(int deltaValue, int newValue, Transform parent, Vector3 startWorldPosition, Transform target)
		{
			StartCoroutine(FloatRoutine(deltaValue, newValue, parent, startWorldPosition, target));
		}

		private IEnumerator FloatRoutine(int deltaValue, int newValue, Transform parent, Vector3 startWorldPosition, Transform target)
		{
			if (m_floaterPrefab != null && target != null)
			{
				GameObject floater = Instantiate(m_floaterPrefab, parent, false);
				floater.transform.position = startWorldPosition;
				Text label = floater.GetComponentInChildren<Text>();
				if (label != null)
				{
					label.text = "+" + deltaValue;
				}

				for (float elapsed = 0f; elapsed < m_floatDuration; elapsed += Time.deltaTime)
				{
					floater.transform.position = Vector3.Lerp(startWorldPosition, target.position, elapsed / m_floatDuration);
					yield return null;
				}

				Destroy(floater);
			}

			if (CoinFloatUpdate != null)
			{
				CoinFloatUpdate(newValue);
			}
		}
	}
}
