/*
 * Age-entry popup fed by an on-screen digit pad (AddNumber, Backspace) or by typing into
 * m_ageInput. Every text change is checked again: the entry is capped at three characters, and the
 * okay button is enabled only for a positive whole number. Pressing okay reads the field again and
 * raises AgeReceived with that age.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuameVio.Lannodex {
	public class AgeGatePopup : BubbleShooter.AnimatorPopup {
		#region events

		public event Action<int> AgeReceived;

		#endregion
		#region public properties
		#endregion
		#region public methods

		/// <summary>
		/// A new digit is refused once the field already parses above 10. For example, "5" plus 3
		/// gives "53", "0" plus 7 is trimmed to "7", and "53" ignores any further digits.
		/// </summary>
		public void AddNumber(int number) {
			int currentAge = 11;
			if (int.TryParse(m_ageInput.text, out currentAge) == true && currentAge > 10) {
				return;
			} else {
				string newString = m_ageInput.text + number;
				newString = newString.TrimStart('0');
				m_ageInput.text = newString;

				HandleAgeEndEdit(newString);
			}
		}

		public void Backspace() {
			string currentString = m_ageInput.text;

			if (currentString.Length > 0) {
				currentString = currentString.Remove(currentString.Length - 1);
				m_ageInput.text = currentString;
				HandleAgeEndEdit(currentString);
			}
		}

		#endregion
		#region Unity lifecycle

		private void Start() {
			m_okayButton.interactable = false;
			m_ageString = m_ageInput.text;
		}

		protected virtual void OnEnable() {
			m_okayButton.onClick.AddListener(HandleOkayClicked);
			m_ageInput.onValueChanged.AddListener(HandleAgeEndEdit);
		}

		protected virtual void OnDisable() {
			m_okayButton.onClick.RemoveListener(HandleOkayClicked);
			m_ageInput.onValueChanged.RemoveListener(HandleAgeEndEdit);
		}
		#endregion
		#region event handling

		private void HandleAgeEndEdit(string ageInputString) {
			int age = -1;
			// Longer input is cut to its first three characters and written back to the field, so
			// "1234" becomes "123".
			if (!string.IsNullOrEmpty(ageInputString) && ageInputString.Length > 3) {
				ageInputString = ageInputString.Substring(0, 3);
				m_ageInput.text = ageInputString;
			}
			if (int.TryParse(ageInputString, out age)) {
				m_okayButton.interactable = age > 0;
			} else {
				m_ageInput.text = ageInputString;
				m_okayButton.interactable = false;
			}
		}

		private void HandleOkayClicked() {
			int age = -1;
			// The text is parsed again here instead of relying on the button's interactable state.
			if (int.TryParse(m_ageInput.text, out age) && age > 0) {
				if (AgeReceived != null) {
					AgeReceived(age);
				}
			}
		}
		#endregion
		#region private properties and serialized fields

		[SerializeField]
		private Button m_okayButton;
		[SerializeField]
		private InputField m_ageInput;

		private string m_ageString;
		#endregion
	}
}
