/*
 * Read-only view model holding the RewardData given to its constructor.
 */
using QuameVio.Windowing;

namespace QuameVio.Lannodex {
	// IMPLEMENTATION
	public class MultiPurchaseSuccessPopupViewModel : BaseViewModel, IMultiPurchaseSuccessPopupViewModel {
		RewardData m_rewardData;

		public RewardData RewardData {
			get {
				return m_rewardData;
			}
		}

		public MultiPurchaseSuccessPopupViewModel(RewardData _rewardData) {
			m_rewardData = _rewardData;
		}
	}
}
