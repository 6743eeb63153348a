using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The level editor's fields of one boss counter attack. Display shows a setting; an edit of
	/// any field raises CounterAttackSettingChanged with the setting as the fields now read (a
	/// field that holds no number keeps its value).
	/// </summary>
	public class CounterAttackPlaceable : MonoBehaviour
	{
		[SerializeField] private Toggle m_enabledToggle;
		[SerializeField] private InputField m_healthPercentField;
		[SerializeField] private InputField m_numberOfAttacksField;
		[SerializeField] private InputField m_coverPercentField;
		[SerializeField] private InputField m_redWeightField;
		[SerializeField] private InputField m_blueWeightField;
		[SerializeField] private InputField m_yellowWeightField;
		[SerializeField] private InputField m_greenWeightField;
		[SerializeField] private InputField m_tealWeightField;
		[SerializeField] private InputField m_purpleWeightField;
		[SerializeField] private InputField m_stoneWeightField;
		[SerializeField] private InputField m_chompyWeightField;
		[SerializeField] private InputField m_dragonFlyWeightField;

		private CounterAttackSetting m_setting;
		/// <summary>
		/// True while Display writes the fields, so listeners fired by those writes are not taken
		/// as user edits.
		/// </summary>
		private bool m_isDisplaying;

		public event Action<CounterAttackSetting> CounterAttackSettingChanged;

		private InputField[] ValueFields
		{
			get
			{
				return new[] { m_healthPercentField, m_numberOfAttacksField, m_coverPercentField, m_redWeightField, m_blueWeightField, m_yellowWeightField,
					m_greenWeightField, m_tealWeightField, m_purpleWeightField, m_stoneWeightField, m_chompyWeightField, m_dragonFlyWeightField };
			}
		}

		public void Display(CounterAttackSetting setting)
		{
			m_setting = setting;
			m_isDisplaying = true;
			m_enabledToggle.isOn = setting.enabled;
			m_healthPercentField.text = setting.healthPercent.ToString();
			m_numberOfAttacksField.text = setting.numberOfAttacks.ToString();
			m_coverPercentField.text = setting.coverPercent.ToString();
			m_redWeightField.text = setting.redWeight.ToString();
			m_blueWeightField.text = setting.blueWeight.ToString();
			m_yellowWeightField.text = setting.yellowWeight.ToString();
			m_greenWeightField.text = setting.greenWeight.ToString();
			m_tealWeightField.text = setting.tealWeight.ToString();
			m_purpleWeightField.text = setting.purpleWeight.ToString();
			m_stoneWeightField.text = setting.stoneWeight.ToString();
			m_chompyWeightField.text = setting.chompyWeight.ToString();
			m_dragonFlyWeightField.text = setting.dragonFlyWeight.ToString();
			m_isDisplaying = false;
		}

		private void OnEnable()
		{
			// Listeners are added on enable and removed on disable. A disabled editor raises
			// nothing, and enabling again does not double them.
			m_enabledToggle.onValueChanged.AddListener(HandleEnabledChanged);
			foreach (InputField field in ValueFields)
			{
				// onEndEdit fires when editing of a field ends, not on each keystroke.
				field.onEndEdit.AddListener(HandleFieldEdited);
			}
		}

		private void OnDisable()
		{
			m_enabledToggle.onValueChanged.RemoveListener(HandleEnabledChanged);
			foreach (InputField field in ValueFields)
			{
				field.onEndEdit.RemoveListener(HandleFieldEdited);
			}
		}

		private void HandleEnabledChanged(bool isOn)
		{
			ApplyFields();
		}

		private void HandleFieldEdited(string text)
		{
			ApplyFields();
		}

		private void ApplyFields()
		{
			if (m_isDisplaying)
			{
				return;
			}

			m_setting.enabled = m_enabledToggle.isOn;
			// Every field is read on any edit, so one change sends the whole setting. A field that
			// does not parse, such as "" or "12.5", keeps the previous value.
			m_setting.healthPercent = Read(m_healthPercentField, m_setting.healthPercent);
			m_setting.numberOfAttacks = Read(m_numberOfAttacksField, m_setting.numberOfAttacks);
			m_setting.coverPercent = Read(m_coverPercentField, m_setting.coverPercent);
			m_setting.redWeight = Read(m_redWeightField, m_setting.redWeight);
			m_setting.blueWeight = Read(m_blueWeightField, m_setting.blueWeight);
			m_setting.yellowWeight = Read(m_yellowWeightField, m_setting.yellowWeight);
			m_setting.greenWeight = Read(m_greenWeightField, m_setting.greenWeight);
			m_setting.tealWeight = Read(m_tealWeightField, m_setting.tealWeight);
			m_setting.purpleWeight = Read(m_purpleWeightField, m_setting.purpleWeight);
			m_setting.stoneWeight = Read(m_stoneWeightField, m_setting.stoneWeight);
			m_setting.chompyWeight = Read(m_chompyWeightField, m_setting.chompyWeight);
			m_setting.dragonFlyWeight = Read(m_dragonFlyWeightField, m_setting.dragonFlyWeight);
			if (CounterAttackSettingChanged != null)
			{
				CounterAttackSettingChanged(m_setting);
			}
		}

		private static int Read(InputField field, int currentValue)
		{
			int value;
			// Text outside the int range also fails to parse and keeps currentValue.
			return int.TryParse(field.text, out value) ? value : currentValue;
		}
	}
}
