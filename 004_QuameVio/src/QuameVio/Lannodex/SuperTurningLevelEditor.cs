/*
 * Edits a level's super type through a dropdown and its bubble count through a text field, and
 * reports each edit through an event that the level editor stores in the level data. The two
 * properties let the editor push a loaded level's values into the widgets. Listeners are added in
 * OnEnable and removed in OnDisable, so edits raise events only while the component is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SuperTurningLevelEditor : MonoBehaviour
    {
        /// <summary>
        /// Reported in place of a count whenever the typed text can't be parsed.
        /// </summary>
        private const short INVALID_BUBBLES_REQUIRED = -1;

        public event Action<short> QuantityRequiredChanged;
        public event Action<string> SuperTypeChanged;

        [SerializeField]
        private InputField quantityInput;

        [SerializeField]
        private Dropdown m_superDropdown;

        /// <summary>
        /// The getter returns the selected option's text. The setter turns null or empty into
        /// "None" and selects the option with exactly that text; if none exists it logs an error
        /// and leaves the selection unchanged. Changing the dropdown value fires onValueChanged, so
        /// while enabled this also raises SuperTypeChanged.
        /// </summary>
        public string superType
        {
            get { return this.m_superDropdown.options[this.m_superDropdown.value].text; }
            set
            {
                string superType = (!string.IsNullOrEmpty(value)) ? value : "None";
                for (int optionIdx = 0; optionIdx < this.m_superDropdown.options.Count; optionIdx++)
                {
                    Dropdown.OptionData dropdownOption = this.m_superDropdown.options[optionIdx];
                    if (dropdownOption.text == superType)
                    {
                        this.m_superDropdown.value = optionIdx;
                        return;
                    }
                }

                Debug.LogError("Could not find dropdown option for superType " + value);
            }
        }
        
        /// <summary>
        /// The getter parses an int, but the edit handler parses a short, so 40000 reads back as
        /// 40000 here yet is reported as -1 by the handler. The setter only rewrites the field
        /// text, which does not fire onEndEdit.
        /// </summary>
        public int bubblesRequired
        {
            get
            {
                string quantityString = quantityInput.text;

                int quantityRequired = -1;
                if (int.TryParse(quantityString, out quantityRequired))
                {
                    return quantityRequired;
                }
                else
                {
                    Debug.LogError(
                        "A non integer value was entered for the bubbles required to use a Super. Please enter an integer only.");

                    return INVALID_BUBBLES_REQUIRED;
                }
            }
            set
            {
                if (this.quantityInput == null)
                {
                    LogIt.Error(this, "null quantityInput.");
                }
                else
                {
                    this.quantityInput.text = value.ToString();
                }
            }
        }

        private void OnEnable()
        {
            this.m_superDropdown.onValueChanged.AddListener(HandleSuperDowndownValueChanged);
            this.quantityInput.onEndEdit.AddListener(HandleChangedQuantityText);
        }

        private void OnDisable()
        {
            this.m_superDropdown.onValueChanged.RemoveListener(HandleSuperDowndownValueChanged);
            this.quantityInput.onEndEdit.RemoveListener(HandleChangedQuantityText);
        }

        private void HandleSuperDowndownValueChanged(int pickedValue)
        {
            string superType = this.m_superDropdown.options[pickedValue].text;
            if (SuperTypeChanged != null)
            {
                SuperTypeChanged(superType);
            }
        }

        /// <summary>
        /// Runs when editing ends. A parsed short is reported as is; anything else, e.g. "abc" or
        /// "40000", logs an error and reports -1.
        /// </summary>
        private void HandleChangedQuantityText(string newQuantityText)
        {
            short bubblesRequiredForSuper = INVALID_BUBBLES_REQUIRED;
            if (short.TryParse(newQuantityText, out bubblesRequiredForSuper))
            {
                if (QuantityRequiredChanged != null)
                {
                    QuantityRequiredChanged(bubblesRequiredForSuper);
                }
            }
            else
            {
                Debug.LogError(
                    "A non integer value was entered for the bubbles required to use a Super. Please enter an integer only.");
                
                if (QuantityRequiredChanged != null)
                {
                    QuantityRequiredChanged(SuperTurningLevelEditor.INVALID_BUBBLES_REQUIRED);
                }
            }
        }
    }
}
