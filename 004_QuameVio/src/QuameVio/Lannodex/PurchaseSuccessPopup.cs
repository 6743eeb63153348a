/*
 * Purchase confirmation popup showing a product icon and a quantity label, playing a purchase
 * sound when its intro starts. Setting quantity or prefixWithX rebuilds the label immediately.
 */
using QuameVio;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex 
{
	public class PurchaseSuccessPopup : ClosePopup
	{
		[SerializeField] private Button m_extraCloseButton;
		[SerializeField] private Text m_coinQuantityText;
		[SerializeField] private Image m_itemImage;
		[SerializeField] private AudioClip m_purchaseSFX;
		private int m_coinQuantity = 0;

		[SerializeField] private bool m_prefixWithX = true;

		public bool prefixWithX
		{
			get { return m_prefixWithX; }
			set 
			{
				m_prefixWithX = value;
				UpdateText ();
			}
		}

		public int quantity 
		{
			get { return m_coinQuantity; }
			set
			{ 
				m_coinQuantity = value;
				UpdateText ();
			}	
		}

		public Sprite productIcon 
		{
			get { return m_itemImage.sprite; }
			set { m_itemImage.sprite = value; }
		}

		protected override void OnEnable()
		{
			// Added before base.OnEnable and removed after base.OnDisable, keeping one listener
			// per enable cycle.
			m_extraCloseButton.onClick.AddListener(OnCloseClicked);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_extraCloseButton.onClick.RemoveListener(OnCloseClicked);
		}

		protected override void OnIntroStart ()
		{
			base.OnIntroStart ();
			PlaySFX ();
		}

		private void UpdateText()
		{
			// Builds an optional "x" prefix plus the localized number. The label is hidden for
			// values of 1 or less, so quantity 1 shows nothing while 5 shows x followed by
			// ConvertInt(5).
			m_coinQuantityText.text = (m_prefixWithX == true ? "x": string.Empty) + Frameworks.Localization.Localization.ConvertInt(m_coinQuantity);
			m_coinQuantityText.gameObject.SetActive(m_coinQuantity > 1);
		}

		private void PlaySFX()
		{
			if (m_purchaseSFX != null)
			{
				AudioManager.instance.PlaySoundEffect(m_purchaseSFX);
			}
		}
	}
}
