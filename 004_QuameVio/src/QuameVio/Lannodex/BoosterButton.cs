using System;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A booster button: shows the stock (a plus sign when none is left), the locked or unlocked
	/// art, the active glow and the free-by-ad banner. A tap raises Clicked, or, while locked,
	/// shows the level that unlocks the booster.
	/// </summary>
	public class BoosterButton : MonoBehaviour
	{
		[SerializeField]
		private Button m_button;

		[SerializeField]
		private Text m_quantityText;

		[SerializeField]
		private GameObject m_quantityBadge;

		[SerializeField]
		private GameObject m_plusIcon;

		[SerializeField]
		private GameObject m_lockedArt;

		[SerializeField]
		private GameObject m_unlockedArt;

		[SerializeField]
		private GameObject m_activeArt;

		[SerializeField]
		private GameObject m_freeBanner;

		[SerializeField]
		private Transform m_tooltipPosition;

		private int m_quantity;
		private bool m_isLocked;
		private bool m_isBoosterActive;

		public event Action Clicked;

		public int requiredLevelToBeatToUnlock { get; set; }

		public Vector3 TooltipPosition
		{
			get { return (m_tooltipPosition != null ? m_tooltipPosition : transform).position; }
		}

		public int quantity
		{
			get { return m_quantity; }
			set
			{
				m_quantity = value;
				m_quantityText.text = value.ToString();
				SetActive(m_quantityBadge, value > 0);
				SetActive(m_plusIcon, value <= 0);
			}
		}

		public bool isLocked
		{
			get { return m_isLocked; }
			set
			{
				m_isLocked = value;
				SetActive(m_lockedArt, value);
				SetActive(m_unlockedArt, !value);
			}
		}

		public bool isBoosterActive
		{
			get { return m_isBoosterActive; }
			set
			{
				m_isBoosterActive = value;
				SetActive(m_activeArt, value);
			}
		}

		public void ToggleFreeBanner(bool show)
		{
			SetActive(m_freeBanner, show);
		}

		/// <summary>
		/// Turns the booster on, as a tutorial requires.
		/// </summary>
		public void EnforceActive()
		{
			isBoosterActive = true;
		}

		private void OnEnable()
		{
			m_button.onClick.AddListener(HandleButtonClicked);
		}

		private void OnDisable()
		{
			m_button.onClick.RemoveListener(HandleButtonClicked);
		}

		private void HandleButtonClicked()
		{
			if (isLocked)
			{
				ToolTipText toolTip = ToolTipService.instance.GetToolTip<ToolTipText>("BoosterLockedToolTip");
				toolTip.toolTipText.fields = new[] { requiredLevelToBeatToUnlock.ToString() };
				toolTip.toolTipText.id = "DecorationSubTabLocked_Text";
				ToolTipService.instance.OpenAt(toolTip, TooltipPosition);
				return;
			}

			if (Clicked != null)
			{
				Clicked();
			}
		}

		private static void SetActive(GameObject art, bool active)
		{
			if (art != null)
			{
				art.SetActive(active);
			}
		}
	}
}
