/*
 * Settings popup with sound-effect and music toggles and an About event. It never changes volume
 * itself; it only raises SfxToggleEvent and BgmToggleEvent for listeners to act on. On enable, the
 * toggles are set from AudioManager's current volumes before their listeners are attached.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject
{
    public class SettingsPopup : ClosePopup
    {
        // Events
        public event Action<bool> SfxToggleEvent;
        public event Action<bool> BgmToggleEvent;
        public event Action AboutButtonClicked;

        // Fields
        [SerializeField]
        private Toggle sfxToggle;
        [SerializeField]
        private Toggle bgmToggle;

        // Methods
        public void SetSfxToggleValue(bool value)
        {
            // Once the popup is enabled, changing isOn to a different value fires onValueChanged,
            // and so SfxToggleEvent.
            sfxToggle.isOn = value;
        }
        public void SetBgmToggleValue(bool value)
        {
            bgmToggle.isOn = value;
        }

        /// <summary>
        /// Raises AboutButtonClicked on request; no button is wired to it in this class.
        /// </summary>
        public void DispatchAboutButtonClicked()
        {
            if (AboutButtonClicked != null)
                AboutButtonClicked();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Runs before the listeners are attached, so setting the initial values raises no
            // toggle events.
            InitToggles();
            sfxToggle.onValueChanged.AddListener(OnSfxToggleChanged);
            bgmToggle.onValueChanged.AddListener(OnBgmToggleChanged);
        }

        protected override void OnDisable()
        {
            if (null != sfxToggle)
            {
                sfxToggle.onValueChanged.RemoveListener(OnSfxToggleChanged);
            }
            if (null != bgmToggle)
            {
                bgmToggle.onValueChanged.RemoveListener(OnBgmToggleChanged);
            }
            base.OnDisable();
        }

        private void InitToggles()
        {
            // A toggle is on only when its volume is approximately 1; for example, a volume of 0.5
            // shows it as off.
            sfxToggle.isOn = Mathf.Approximately(AudioManager.instance.sfxVolume, 1f);
            bgmToggle.isOn = Mathf.Approximately(AudioManager.instance.bgmVolume, 1f);
        }

        protected virtual void OnSfxToggleChanged(bool isOn)
        {
            if (null != SfxToggleEvent)
            {
                SfxToggleEvent(isOn);
            }
        }

        protected virtual void OnBgmToggleChanged(bool isOn)
        {
            if (null != BgmToggleEvent)
            {
                BgmToggleEvent(isOn);
            }
        }
    }
}
