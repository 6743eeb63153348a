using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// The level's bubble count field: an edit raises ValueChanged with the number entered (a
	/// text that is no number restores the count); setting value only shows it.
	/// </summary>
	public class BubbleCounter : MonoBehaviour
	{
		[SerializeField]
		private InputField m_inputField;

		private int m_value;

		public event Action<int> ValueChanged;

		public int value
		{
			get { return m_value; }
			set
			{
				m_value = value;
				m_inputField.text = value.ToString();
			}
		}

		private void OnEnable()
		{
			m_inputField.onEndEdit.AddListener(HandleEndEdit);
		}

		private void OnDisable()
		{
			m_inputField.onEndEdit.RemoveListener(HandleEndEdit);
		}

		private void HandleEndEdit(string text)
		{
			int newValue;
			if (!int.TryParse(text, out newValue))
			{
				value = m_value;
				return;
			}

			value = newValue;
			if (ValueChanged != null)
			{
				ValueChanged(newValue);
			}
		}
	}
}
