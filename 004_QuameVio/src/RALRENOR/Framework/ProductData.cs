using System.Collections.Generic;
using UnityEngine;

namespace RALRENOR.Framework
{
    /**
     * A product is something that you can purchase (sometimes only certain and/or multiple times) within the app.
     */
    public class ProductData
    {
        /// <summary>
        /// Placeholder values that a ProductData made with the parameterless constructor reports
        /// until real store data is assigned.
        /// </summary>
        private string m_productId = "com.test.product";
        private string m_formattedPrice = "$0.99";
        private string m_price = "0.99";
        private string m_title = "Coin Pack 1";
        private string m_description = "Buy some coins.";
        private string m_currencyCode = "USD";
        private string m_countryCode = "USA";

        // Adding the ability to get a currency's country code.
        private static readonly Dictionary<SystemLanguage, string> COUNTRY_CODES = new Dictionary<SystemLanguage, string>
        {
            {SystemLanguage.Afrikaans, "ZA"},
            {SystemLanguage.Arabic, "SA"},
            {SystemLanguage.Basque, "US"},
            {SystemLanguage.Belarusian, "BY"},
            {SystemLanguage.Bulgarian, "BJ"},
            {SystemLanguage.Catalan, "ES"},
            {SystemLanguage.Chinese, "CN"},
            {SystemLanguage.Czech, "HK"},
            {SystemLanguage.Danish, "DK"},
            {SystemLanguage.Dutch, "BE"},
            {SystemLanguage.English, "US"},
            {SystemLanguage.Estonian, "EE"},
            {SystemLanguage.Faroese, "FU"},
            {SystemLanguage.Finnish, "FI"},
            {SystemLanguage.French, "FR"},
            {SystemLanguage.German, "DE"},
            {SystemLanguage.Greek, "JR"},
            {SystemLanguage.Hebrew, "IL"},
            {SystemLanguage.Hungarian, "HU"},
            {SystemLanguage.Icelandic, "IS"},
            {SystemLanguage.Indonesian, "ID"},
            {SystemLanguage.Italian, "IT"},
            {SystemLanguage.Japanese, "JP"},
            {SystemLanguage.Korean, "KR"},
            {SystemLanguage.Latvian, "LV"},
            {SystemLanguage.Lithuanian, "LT"},
            {SystemLanguage.Norwegian, "NO"},
            {SystemLanguage.Polish, "PL"},
            {SystemLanguage.Portuguese, "PT"},
            {SystemLanguage.Romanian, "RO"},
            {SystemLanguage.Russian, "RU"},
            {SystemLanguage.SerboCroatian, "SP"},
            {SystemLanguage.Slovak, "SK"},
            {SystemLanguage.Slovenian, "SI"},
            {SystemLanguage.Spanish, "ES"},
            {SystemLanguage.Swedish, "SE"},
            {SystemLanguage.Thai, "TH"},
            {SystemLanguage.Turkish, "TR"},
            {SystemLanguage.Ukrainian, "UA"},
            {SystemLanguage.Vietnamese, "VN"},
            {SystemLanguage.ChineseSimplified, "CN"},
            {SystemLanguage.ChineseTraditional, "CN"},
            {SystemLanguage.Unknown, "US"}
        };
        
        /// <summary>
        /// Leaves every field at the placeholder values above.
        /// </summary>
        public ProductData()
        {
        }
        
        /// <summary>
        /// Assigns through the properties, so any logic added to a setter also runs here.
        /// </summary>
        public ProductData(string productId, string formattedPrice, string price, string title, string description, string countryCode, string currencyCode)
        {
            this.ProductId = productId;
            this.FormattedPrice = formattedPrice;
            this.Price = price;
            this.Title = title;
            this.Description = description;
            this.CountryCode = countryCode;
            this.CurrencyCode = currencyCode;
        }

        /// <summary>
        /// Fills the product from Unity IAP metadata. localizedPrice is a decimal, and ToString()
        /// formats it with the current culture, so Price can hold "0,99" rather than "0.99" on some
        /// devices.
        /// </summary>
        public ProductData(string productId, UnityEngine.Purchasing.Product unityProductInfo)
          : this(productId, unityProductInfo.metadata.localizedPriceString, unityProductInfo.metadata.localizedPrice.ToString(), unityProductInfo.metadata.localizedTitle, unityProductInfo.metadata.localizedDescription, unityProductInfo.metadata.isoCurrencyCode, unityProductInfo.metadata.isoCurrencyCode)
        {
        }
        
        /// <summary>
        /// Copy constructor. CountryCode is read through its getter, so the copy gets the code
        /// derived from the device language, not the source's stored field.
        /// </summary>
        public ProductData(ProductData myClone)
            : this(myClone.ProductId, myClone.FormattedPrice, myClone.Price, myClone.Title, myClone.Description, myClone.CountryCode, myClone.CurrencyCode)
        {

        }

        /// <summary>
        /// The productId is the identifier that you use for all IAPs in BINGWF/Android/iOS stores.
        /// </summary>
        public string ProductId { get { return this.m_productId; } set { this.m_productId = value; } }

        /// <summary>
        /// A formatted price is something that contains the way that the price will be shown to the local user. 
        /// It is up to the local store to decide how this will be done. 
        /// For example, for China it would be CNY2.00.
        /// </summary>
        public string FormattedPrice { get { return this.m_formattedPrice; } set { this.m_formattedPrice = value; } }

        /// <summary>
        /// This is the value of the cost WITHOUT any kind of sign, comma, or currency marker.
        /// For China it would just be 2.0 and <b>not</b> something like Y2.0 or 2$ or 2.0CNY.
        /// </summary>
        public string Price { get { return this.m_price; } set { this.m_price = value; } }

        /// <summary>
        /// The title is actually invalid because there is no title version of this within IAP, only the name version. 
        /// But hopefully it may be re-added in the future.
        /// We may want to add the name as a fallback to this if we find that it causes issues.
        /// </summary>
        public string Title { get { return this.m_title; } set { this.m_title = value; } }

        /// <summary>
        /// The description is something that the local user would want to know before a purchase. 
        /// This is primarily used in Android, but if added to iOS, it may help.
        /// </summary>
        public string Description { get { return this.m_description; } set { this.m_description = value; } }

        /// <summary>
        /// This is the full name of the valid currency for this product. 
        /// This may be different from the country code in some circumstances. 
        /// Either way, both of these deal with money.
        /// </summary>
        public string CurrencyCode { get { return this.m_currencyCode; } set { this.m_currencyCode = value; } }

        /// <summary>
        /// This is the country code for the user's local region. 
        /// This is (or can be) different from the currencyCode because they play the same game in two different countries, 
        /// but both use the same money (for example, America and Canada both use the same exact base currency).
        /// </summary>
        public string CountryCode
        {
            // The stored value is never returned as is. Every read recomputes it from the device
            // language and overwrites the field.
            get
            {
                // Application.systemLanguage is the device UI language, not the store region. For
                // example, a device set to Japanese reads "JP" whatever the currency code is.
                m_countryCode = ToCountryCode(Application.systemLanguage);
                return m_countryCode;
            }
            
            // A value set here is replaced by the next read of CountryCode.
            set => m_countryCode = value;
        }

        // Adding the ability to get a currency's country code.
        public static string ToCountryCode(SystemLanguage language)
        {
            // Every language in the table returns its own entry. For example,
            // SystemLanguage.German gives "DE".
            if (COUNTRY_CODES.TryGetValue(language, out string tryVal))
            {
                return tryVal;
            }

            // Any language missing from the table falls back to the Unknown entry, "US". This
            // never throws, because Unknown is always present in the table.
            return COUNTRY_CODES[SystemLanguage.Unknown];
        }
    }
}
