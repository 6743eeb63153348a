/*
 * Purchase prompt for a single booster. DisplayBooster fills in the name, description, icon, price
 * and quantity labels from the booster and icon databases, with an optional struck-out pre-sale
 * price. The player's coin total is refreshed at every intro and outro phase. If SetupFTUEMode is
 * called before the popup opens, that showing uses a tutorial group with no close button and no
 * back-button dismissal.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex {
	public class BuyBoosterPopup : BubbleShooter.ConfirmCancelPopup {
		#region public methods

		public void DisplayBooster(BoosterType boost, int quantity = 1, int overridePrice = 0) {
			var costOfBooster = m_boosterDatabase.GetCoinCost(boost);
			var costBoosterSaleMode = m_boosterDatabase.GetCoinCostSale(boost);

			// A positive override replaces the listed price and cancels any sale, so overridePrice
			// 50 shows 50 with no strike-out.
			if (overridePrice > 0) {
				costOfBooster = overridePrice;
				costBoosterSaleMode = 0;
			}

			// A sale cost above zero shows the regular cost struck out and uses the sale cost as
			// the price. For example, cost 100 and sale 60 show "100" struck out and "60" as the
			// price.
			if (m_strikeOutCoinText != null) {
				m_strikeOutCoinText.gameObject.SetActive(costBoosterSaleMode > 0);
				m_strikeOutCoinText.text = Localization.ConvertInt(costOfBooster);
			}
			if (costBoosterSaleMode > 0) {
				costOfBooster = costBoosterSaleMode;
			}

			m_boosterNameText.text = m_boosterDatabase.GetLocalizedName(boost);
			m_boosterCoinCostText.text = Localization.ConvertInt(costOfBooster);
			m_boosterBlurbText.text = m_boosterDatabase.GetLocalizedDescription(boost);
			m_boosterIconImage.sprite = m_iconDatabase.GetIcon(boost.ToString());
			m_playerCoinCountText.text = Localization.ConvertInt(SmurfInventory.coinCount);
			if (boost == BoosterType.MoreBubblesInGame) {
				m_ingameMoreBubblesQuantityText.gameObject.SetActive(true);
				m_ingameMoreBubblesQuantityText.text = string.Format("+{0}", GameConstants.GetInt("MORE_BUBBLES_IN_GAME_QUANTITY"));
			} else {
				m_ingameMoreBubblesQuantityText.gameObject.SetActive(false);
			}

			// The quantity label appears only when more than one item is offered.
			if (quantity > 1) {
				m_boosterQuantityText.gameObject.SetActive(true);
				m_boosterQuantityText.text = quantity.ToString();
			} else {
				m_boosterQuantityText.gameObject.SetActive(false);
			}

		}
		#endregion
		#region protected methods

		protected override void OnDisable() {
			base.OnDisable();
			// Resetting the flag here limits tutorial mode to the showing it was set up for.
			m_isFtueMode = false;
		}
		protected override void OnIntroStart() {
			UpdatePlayerCoinCount();
			// The layout is chosen before the base intro runs, so the correct group is already
			// visible while the animation plays.
			UpdateUILayout();
			base.OnIntroStart();
		}

		protected override void OnIntroEnd() {
			UpdatePlayerCoinCount();
			base.OnIntroEnd();
		}

		protected override void OnOutroStart() {
			UpdatePlayerCoinCount();
			base.OnOutroStart();
		}

		protected override void OnOutroEnd() {
			UpdatePlayerCoinCount();
			base.OnOutroEnd();
		}
		#endregion
		#region private methods

		private void UpdatePlayerCoinCount() {
			if (m_playerCoinCountText != null) {
				m_playerCoinCountText.text = Localization.ConvertInt(SmurfInventory.coinCount);
			}
		}

		private void UpdateUILayout() {
			if (m_isFtueMode) {
				closeButton.gameObject.SetActive(false);
				m_baseGroup.gameObject.SetActive(false);
				m_ftueGroup.gameObject.SetActive(true);
				// In tutorial mode the back button cannot dismiss the prompt, and the close button
				// is also hidden.
				dismissOnBackButton = false;
			} else {
				m_baseGroup.gameObject.SetActive(true);
				m_ftueGroup.gameObject.SetActive(false);
				closeButton.gameObject.SetActive(true);
				dismissOnBackButton = true;
			}
		}
		#endregion

		public void SetupFTUEMode() {
			m_isFtueMode = true;
		}
		#region private serialized fields

		[SerializeField]
		private Text m_boosterNameText;

		[SerializeField]
		private Text m_boosterCoinCostText;

		[SerializeField]
		private Text m_strikeOutCoinText;

		[SerializeField]
		private Text m_boosterBlurbText;

		[SerializeField]
		private Text m_playerCoinCountText;

		[SerializeField]
		private Image m_boosterIconImage;

		[SerializeField]
		private IconDatabase m_iconDatabase;

		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		[SerializeField]
		private GameObject m_baseGroup;

		[SerializeField]
		private GameObject m_ftueGroup;

		[SerializeField]
		private Text m_ingameMoreBubblesQuantityText;
		[SerializeField]
		private Text m_boosterQuantityText;

		public Transform attachPoint;
		#endregion
		#region private propeties and fields

		private bool m_isFtueMode;
		#endregion
	}
}
