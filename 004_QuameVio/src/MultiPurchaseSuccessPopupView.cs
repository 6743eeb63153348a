/*
 * Shows what a multi-item purchase granted, reading the reward list from its view model. Assigning
 * ViewModel redraws at once. Coin and smurfberry entries are summed into their two counters and
 * removed from the shared list. The remaining boosters fill the serialized slots in order.
 * OnIntroStart passes the remaining booster count to an animator.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class MultiPurchaseSuccessPopupView : ClosePopup, IView<IMultiPurchaseSuccessPopupViewModel> {
	// INSPECTOR
	[SerializeField]
	IconDatabase m_iconDb;
	[SerializeField]
	GameObject m_coinsParentObject;
	[SerializeField]
	Text m_coinsText;
	[SerializeField]
	GameObject m_smurfberryParentObject;
	[SerializeField]
	Text m_smurfberryAmoutText;
	[SerializeField]
	BoosterUIObject[] m_boosterObjects;
	// Helps with animations, especially when booster count is higher than 3
	[SerializeField]
	Animator m_boosterAnimator;

	// PRIVATES
	IMultiPurchaseSuccessPopupViewModel m_viewModel;

	/// <summary>
	/// The setter both stores and redraws, so the view model must hold its RewardData before it is
	/// assigned.
	/// </summary>
	public IMultiPurchaseSuccessPopupViewModel ViewModel {
		private get {
			return m_viewModel;
		}
		set {
			m_viewModel = value;
			RefreshView();
		}
	}

	protected override void OnIntroStart() {
		base.OnIntroStart();

		if (m_boosterAnimator) {
			// RefreshView removes coin and smurfberry entries, so once it has run this count
			// covers other boosters only.
			m_boosterAnimator.SetInteger("BoosterNumber", ViewModel.RewardData.boosters.Count);
		}
	}

	void RefreshView() {
		// get the total amount from coins and smurfberry boosters
		int totalCoins = 0;
		int totalBerry = 0;
		// Entries removed from the view model's list are gone for every later reader. i--
		// re-checks the slot the next element shifts into. For example, [Coins 100, Hammer 1,
		// Coins 50] leaves totalCoins 150 and the list [Hammer 1].
		for (int i = 0; i < ViewModel.RewardData.boosters.Count; i++) {
			if (ViewModel.RewardData.boosters[i].booster == BoosterType.CoinsSingle) {
				totalCoins += ViewModel.RewardData.boosters[i].quantity;
				ViewModel.RewardData.boosters.RemoveAt(i);
				i--;
			} else if (ViewModel.RewardData.boosters[i].booster == BoosterType.SmurfberrySingle) {
				totalBerry += ViewModel.RewardData.boosters[i].quantity;
				ViewModel.RewardData.boosters.RemoveAt(i);
				i--;
			}
		}

		if (m_coinsParentObject != null) {
			m_coinsParentObject.SetActive(totalCoins > 0);
		}
		if (m_coinsText != null && totalCoins > 0) {
			m_coinsText.text = string.Format("x{0}", Localization.ConvertInt(totalCoins));
		}

		if (m_smurfberryParentObject != null) {
			m_smurfberryParentObject.SetActive(totalBerry > 0);
		}
		if (m_smurfberryAmoutText != null && totalBerry > 0) {
			m_smurfberryAmoutText.text = string.Format("x{0}", Localization.ConvertInt(totalBerry));
		}

		// iterate over the remaining boosters and have the correct parent active
		int boosterCount = ViewModel.RewardData.boosters.Count;
		// Only as many boosters as there are slots get shown, and extra entries are skipped. Slots
		// past boosterCount are not changed here.
		for (int i = 0; i < boosterCount; i++) {
			if (m_boosterObjects.Length > i) {
				m_boosterObjects[i].boosterParentObject.SetActive(true);
				m_boosterObjects[i].boosterImage.sprite = m_iconDb.GetIcon(ViewModel.RewardData.boosters[i].booster.ToString());
				m_boosterObjects[i].boosterQty.text = string.Format("x{0}", Localization.ConvertInt(ViewModel.RewardData.boosters[i].quantity));
			}
		}
	}

	[Serializable]
	struct BoosterUIObject {
		public GameObject boosterParentObject;
		public Image boosterImage;
		public Text boosterQty;
	}
}
