 

/*
 * Plain data holder for one Google Play product listing, with every field, including the micros
 * amount, kept as a string.
 */
namespace Prime31
{
	// https://developer.android.com/google/play/billing/billing_reference#billing-info
	public class GoogleSkuInfo
	{
		public string productId;
	    public string price;
		public string title;
	    public string description;
		public string priceAmountMicros;
		public string priceCurrencyCode;

	}
}
