 

namespace Prime31
{
	public class StoreKitProduct
	{
		/// <summary>
		/// Product details filled from the store.
		/// </summary>
		public string productIdentifier;
		public string formattedPrice;

		// be sure your price and currencyCode are valid independently of formattedPrice, as they may be nil
		// if there was an error up at Apple's side (it can happen, weird ain't it)
		public string price;
		public string title;
		public string description;
		public string countryCode;
		public string currencyCode;
	}
}
