/*
 * Editing form for one minimap event, bound to an IMinimapEventEditViewModel. On every refresh
 * SetDisplay copies the view model's EventData into the input fields and both date pickers,
 * rebuilds the theme dropdown and selects the theme that matches the event's files. Choosing a
 * theme writes that theme's file data straight into EventData. Save hands the field texts and the
 * pickers' displayed dates to the view model for validation.
 */
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuameVio.Lannodex.EventsEditor
{
    public class MinimapEventEditView : BaseView<IMinimapEventEditViewModel>
    {
        [SerializeField]
        private MinimapEventThemes m_minimapThemes;
        [SerializeField]
        private Button m_closeButton;
        [SerializeField]
        private Button m_saveButton;
        [SerializeField]
        private InputField m_eventIdInputField;
        [SerializeField]
        private InputField m_minVersionInputField;
        [SerializeField]
        private InputField m_requiredLevelInputField;
        [SerializeField]
        private InputField m_hoursBeforeComingSoonInputField;
        [SerializeField]
        private DatePickerHelper m_startTime;
        [SerializeField]
        private DatePickerHelper m_endTime;
        [SerializeField]
        private Dropdown m_themesDropdown;
        [SerializeField]
        private InputField m_levelsFilesInputField;


        protected override void RefreshView()
        {
            SetDisplay();
        }

        /// <summary>
        /// Any property change redraws the whole form, overwriting unsaved edits in the fields.
        /// </summary>
        protected override void RefreshProperty(string key)
        {
            RefreshView();
        }

        private void OnEnable()
        {
            // The close handler is read from ViewModel at this point, so a view model must be
            // assigned before the object is enabled.
            m_closeButton.onClick.AddListener(ViewModel.HandleCloseButtonClicked);
            m_saveButton.onClick.AddListener(SaveButtonAction);
            m_themesDropdown.onValueChanged.AddListener(HandleThemeValueChanged);
        }

        private void HandleThemeValueChanged(int option)
        {
            // Changes the shared event data immediately, without going through
            // ValidateAndSaveData.
            m_minimapThemes.ModifyEventDataBasedOnTheme(m_themesDropdown.options[option].text, ViewModel.EventData);
        }

        private void SaveButtonAction()
        {
            // Dates are sent as the text the pickers currently display, so their display format
            // must be one that DateTime.Parse in SetDisplay can read back.
            ViewModel.ValidateAndSaveData(m_eventIdInputField.text, m_minVersionInputField.text, m_requiredLevelInputField.text,
                m_hoursBeforeComingSoonInputField.text, m_startTime.dateText.text,m_endTime.dateText.text);
        }

        private void OnDisable()
        {
            // RemoveAllListeners also drops any listeners that other code added to these controls.
            m_closeButton.onClick.RemoveAllListeners();
            m_saveButton.onClick.RemoveAllListeners();
            m_themesDropdown.onValueChanged.RemoveAllListeners();
        }

        private void SetDisplay()
        {
            m_eventIdInputField.text = ViewModel.EventData.ID.ToString();
            m_minVersionInputField.text = ViewModel.EventData.minVersion.ToString();
            m_requiredLevelInputField.text = ViewModel.EventData.requiredLevel + "";
            m_hoursBeforeComingSoonInputField.text = ViewModel.EventData.hoursBeforeComingSoon + "";
            // DateTime.Parse throws FormatException on text it cannot read, which stops the rest
            // of the refresh.
            m_startTime.UpdateDateTime(System.DateTime.Parse(ViewModel.EventData.startDateTime));
            m_endTime.UpdateDateTime(System.DateTime.Parse(ViewModel.EventData.endDateTime));

            var themeNames = m_minimapThemes.GetAllThemeNames();
            var themeNameOptions = new List<Dropdown.OptionData>();

            foreach (var name in themeNames)
            {
                themeNameOptions.Add(new Dropdown.OptionData(name));
            }
            m_themesDropdown.options = themeNameOptions;
            // When no theme matches, the name is empty, so nothing is selected and the dropdown
            // keeps its previous index.
            var selectedTheme = m_minimapThemes.GetThemeNameBasedOnEventData(ViewModel.EventData);
            for (int i = 0; i < themeNameOptions.Count; i++)
            {
                if (themeNameOptions[i].text == selectedTheme)
                {
                    // Setting value can raise onValueChanged, which reapplies the same theme's
                    // data to EventData.
                    m_themesDropdown.value = i;
                    break;
                }
            }
        }
    }
}
