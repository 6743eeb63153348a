/*
 * Refits a sibling Text's font size through the scale extensions, both on a timer and whenever
 * text is set through UpdateText.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.UI
{
	public class DynamicTextThrottler : MonoBehaviour
	{
		[SerializeField, FormerlySerializedAs("updateFrequency")] private float m_updateFrequency;

		private Text m_myText;
		/// <summary>
		/// The counter rises from -m_updateFrequency, and a refit runs once it passes zero.
		/// Starting at 1, the first Update refits at once; with frequency 2, later refits come
		/// about every 2 seconds. With frequency 0, the counter stays at 0 and no refit follows the
		/// first.
		/// </summary>
		private float m_nextCheck = 1;

		#region Mono Methods

		[UsedImplicitly]
		private void Awake()
		{
			m_myText = GetComponent<Text>();
		}

		[UsedImplicitly]
		private void Update()
		{
			if (m_updateFrequency > 0)
				m_nextCheck += Time.deltaTime;

			if (m_nextCheck <= 0)
				return;

			UpdateTextScale();

			m_nextCheck = -m_updateFrequency;
		}

		#endregion

		#region Public Methods

		[PublicAPI]
		public void UpdateText(string text)
		{
			if (m_myText == null)
				return;

			m_myText.text = text;
			UpdateTextScale();
		}

		[PublicAPI]
		public void UpdateTextScale()
		{
			m_myText.UpdateTextScale();
		}

		#endregion
	}
}
