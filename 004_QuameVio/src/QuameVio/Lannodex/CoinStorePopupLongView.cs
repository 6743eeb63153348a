using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The store's "more" page: the short view's behaviour over the long layout's items.
	/// </summary>
	public class CoinStorePopupLongView : CoinStorePopupShortView
	{
		protected override List<StoreItemData> GetValidItems()
		{
			return m_owner.GetValidItemsLongView();
		}
	}
}
