/*
 * Drives the super meter display: a fill bar clamped to 0..1, a color-specific orb and icon, a
 * particle effect when full, a plus icon while not full, and locked or unlocked art. A click
 * raises Clicked only when the meter is unlocked and SUPER input is free. On a locked meter, a
 * click opens a tooltip showing requiredLevelToBeatToUnlock instead. Begin resets the meter to
 * zero, and Finish stops the fill and the effect.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SuperMeterHud : QuameVio.BubbleShooter.SuperMeterHud
    {
        public event Action Clicked;

        public int requiredLevelToBeatToUnlock { get; set; }

        [SerializeField]
        private ImageFillMeter m_fillMeter;

        [SerializeField]
        private ParticleSystem m_fullEffect;

        [SerializeField]
        private Button m_superActivateButton;

        [SerializeField]
        private Image m_meterOrbImage;

        [SerializeField]
        private Image m_meterIconImage;

        [SerializeField]
        private Sprite m_redSprite;

        [SerializeField]
        private Sprite m_greenSprite;

        [SerializeField]
        private Sprite m_blueSprite;

        [SerializeField]
        private Sprite m_yellowSprite;

        [SerializeField]
        private Sprite m_tealSprite;

        [SerializeField]
        private Sprite m_purpleSprite;

        [SerializeField]
        private Sprite m_redIcon;

        [SerializeField]
        private Sprite m_greenIcon;

        [SerializeField]
        private Sprite m_blueIcon;

        [SerializeField]
        private Sprite m_yellowIcon;

        [SerializeField]
        private Sprite m_tealIcon;

        [SerializeField]
        private Sprite m_purpleIcon;

        [SerializeField]
        private GameObject m_lockedArt;

        [SerializeField]
        private GameObject m_unlockedArt;

        [SerializeField]
        private GameObject m_plusIcon;

        [SerializeField]
        private Animator m_extraSuperAnimator;

        [SerializeField]
        private Transform m_tooltipPosition;

        /// <summary>
        /// Backing field only. Set isLocked instead, so the locked and unlocked art are toggled
        /// too.
        /// </summary>
        private bool m_isLocked = false;

        private BubbleColorMask m_color;

        private float m_superValue;

        public bool isLocked
        {
            get
            {
                return m_isLocked;
            }

            set
            {
                // Each art object is optional; a missing one is skipped.
                m_isLocked = value;
                if (m_unlockedArt)
                {
                    m_unlockedArt.SetActive(!value);
                }

                if (m_lockedArt)
                {
                    m_lockedArt.SetActive(value);
                }
            }
        }

        public UnityEngine.Vector3 TooltipPosition
        {
            get
            {
                return m_tooltipPosition.position;
            }
        }

        public override Transform MeterOrbLocationTransform
        {
            get
            {
                // Logs an error and returns null when the orb image is unassigned, so callers must
                // handle null.
                if(m_meterOrbImage == null)
                {
                    LogIt.Error("SuperMeterHud", "Meter Orb Image not set. How is this possible..");
                    return null;
                }

                return m_meterOrbImage.transform;
            }
        }

        public Transform SuperButtonTransform
        {
            get
            {
                return m_superActivateButton.transform;
            }
        }

        private void Start()
        {
            // Zeroes both the fill meter's starting value and superValue, which also updates the
            // full effect and the plus icon.
            m_fillMeter.SetInitialValue(0);
            superValue = 0;
        }

        public void Click()
        {
            // A locked meter only shows the unlock tooltip and never raises Clicked.
            if(isLocked)
            {
                Test();
                return;
            }

            // Clicked fires only when InputLocker reports SUPER as unlocked and at least one
            // handler is attached.
            if(InputLocker.IsLocked(InputLocker.Inputs.SUPER) == false)
            {
                if (Clicked != null)
                {
                    Clicked();
                }
            }
        }
        
        // Super UI Logic
        public void ActivateExtraSuperFill()
        {
            if(m_extraSuperAnimator)
            {
                // Sets the Active bool on the optional extra-fill animator. Without an animator,
                // this does nothing.
                m_extraSuperAnimator.SetBool("Active", true);
            }
        }
        
        public float superValue
        {
            get
            {
                return m_superValue;
            }

            set
            {
                // Clamps before comparing, so 1.4 becomes 1 and -0.2 becomes 0. The fill meter is
                // touched only on a real change, but the full-effect check runs on every set.
                value = Mathf.Clamp(value, 0f, 1f);
                if (value != m_superValue)
                {
                    m_superValue = value;
                    m_fillMeter.fillAmount = m_superValue;
                }

                EnableOrDisableFullEffect();
            }
        }

        public override QuameVio.BubbleShooter.BubbleColorMask color
        {
            get
            {
                return m_color;
            }

            set
            {
                // Values outside the six supported colors are ignored, leaving the previous color
                // and sprites in place.
                if (IsValidSuperColor(value))
                {
                    m_color = value;
                    SetMeterColor(m_color);
                }
            }
        }

        private void SetMeterColor(BubbleColorMask meterColor)
        {
            // Each supported color swaps both the orb sprite and the icon sprite. The default
            // branch only logs and is not reached through the color setter.
            switch (meterColor)
            {
                case QuameVio.BubbleShooter.BubbleColorMask.blue:
                    m_meterOrbImage.sprite = m_blueSprite;
                    m_meterIconImage.sprite = m_blueIcon;
                    break;
                case QuameVio.BubbleShooter.BubbleColorMask.green:
                    m_meterOrbImage.sprite = m_greenSprite;
                    m_meterIconImage.sprite = m_greenIcon;
                    break;
                case QuameVio.BubbleShooter.BubbleColorMask.purple:
                    m_meterOrbImage.sprite = m_purpleSprite;
                    m_meterIconImage.sprite = m_purpleIcon;
                    break;
                case QuameVio.BubbleShooter.BubbleColorMask.red:
                    m_meterOrbImage.sprite = m_redSprite;
                    m_meterIconImage.sprite = m_redIcon;
                    break;
                case QuameVio.BubbleShooter.BubbleColorMask.teal:
                    m_meterOrbImage.sprite = m_tealSprite;
                    m_meterIconImage.sprite = m_tealIcon;
                    break;
                case QuameVio.BubbleShooter.BubbleColorMask.yellow:
                    m_meterOrbImage.sprite = m_yellowSprite;
                    m_meterIconImage.sprite = m_yellowIcon;
                    break;
                default:
                    LogIt.Error("SuperMeterHud", "Did not recognize color " + meterColor);
                    break;
            }
        }

        private bool IsValidSuperColor(BubbleColorMask value)
        {
            // Only exact equality with one of the six named values passes.
            return value == QuameVio.BubbleShooter.BubbleColorMask.blue
                   || value == QuameVio.BubbleShooter.BubbleColorMask.green
                   || value == QuameVio.BubbleShooter.BubbleColorMask.purple
                   || value == QuameVio.BubbleShooter.BubbleColorMask.red
                   || value == QuameVio.BubbleShooter.BubbleColorMask.teal
                   || value == QuameVio.BubbleShooter.BubbleColorMask.yellow;
        }

        internal void Finish()
        {
            // Stops the fill meter and the full effect but leaves superValue as it was.
            m_fillMeter.Finish();
            m_fullEffect.Stop();
        }

        internal void Begin()
        {
            // Restarts the fill meter and resets it and superValue to zero. Through the setter,
            // this also stops the full effect and shows the plus icon.
            m_fillMeter.Begin();
            m_fillMeter.SetInitialValue(0);
            superValue = 0;
            EnableOrDisableFullEffect();
        }

        private void EnableOrDisableFullEffect()
        {
            // Checking isPlaying stops the effect from restarting each time the value is set. For
            // example, setting 1 twice keeps one continuous play.
            if (m_superValue >= 1f && m_fullEffect.isPlaying == false)
            {
                m_fullEffect.Play();
            }
            else if (m_superValue < 1f && m_fullEffect.isPlaying)
            {
                m_fullEffect.Stop();
            }

            // The plus icon shows while the meter is below full.
            m_plusIcon.SetActive((m_superValue < 1f));
        }

        private void Test()
        {
            // Fetches the locked tooltip and fills its text with the localization id and the
            // required level as the replacement field. It then opens the tooltip at the tooltip
            // anchor.
            ToolTipText toolTip = ToolTipService.instance.GetToolTip<ToolTipText>("BoosterLockedToolTip");

            // Override the text using field replacement 
            toolTip.toolTipText.fields = new[] { this.requiredLevelToBeatToUnlock.ToString() };
            toolTip.toolTipText.id = "DecorationSubTabLocked_Text";

            ToolTipService.instance.OpenAt(toolTip, m_tooltipPosition.position);
        }
    }
}
