/*
 * Clears its Text when enabled and again every five to ten seconds of game time while active. The
 * saveService property returns SmurfsSaveService.Instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{	
    public class ABDebugDisplay : MonoBehaviour
    {	
		[SerializeField] private Text text;

		/// <summary>
		/// Starts at zero, so the first Update after OnEnable also runs UpdateText.
		/// </summary>
		float m_scheduledTextUpdateTime;

		void OnEnable()
        {
			UpdateText();
		}

		void Update()
        {
			if (Time.time > m_scheduledTextUpdateTime){
				UpdateText();
				//Randomize to balance the shared call.
				m_scheduledTextUpdateTime = Time.time + UnityEngine.Random.Range(5.0f, 10.0f);
			}
		}

		void UpdateText()
        {
			text.text = string.Empty;
        }

		SmurfsSaveService saveService
        {
			get { return SmurfsSaveService.Instance; }
        }
    }
}
