/*
 * Works out a language code for the device. It first asks Android's java.util.Locale through the
 * JNI bridge, joining language, country and variant with hyphens. If that gives nothing, it falls
 * back to the .NET current UI culture's two-letter code.
 */
using UnityEngine;

using System;
using System.Globalization;
using System.Runtime.InteropServices;

using QuameVio.Frameworks.Localization;

public class LocaleGetter : MonoBehaviour 
{
	[DllImport ("__Internal", EntryPoint="_swrveiOSLanguage")]
	private static extern string _swrveiOSLanguage();

	public static string GetLocale()
	{
		string language = "en";

		// Replaces the "en" default. A null or empty result sends control to the culture fallback
		// below.
		language = getNativeLanguage();
		if (string.IsNullOrEmpty(language))
		{
			CultureInfo ci = System.Globalization.CultureInfo.CurrentUICulture;
			string culture = ci.TwoLetterISOLanguageName.ToLower();
			// "iv" is the two-letter name of the invariant culture. It is skipped so it is never
			// returned as a language.
			if (culture != "iv")
			{
				language = culture;
			}
		}
		// Turns null into "en", for example when not on Android and the culture is invariant.
		language = language ?? "en";
		return language;
	}

	private static string getNativeLanguage()
	{
		string result = null;
		
		try
		{
			using(AndroidJavaClass javaLocaleClass = new AndroidJavaClass("java.util.Locale"))
			{
				AndroidJavaObject javaLocaleObject = javaLocaleClass.CallStatic<AndroidJavaObject>("getDefault");
				result = javaLocaleObject.Call<string>("getLanguage");
				// Add country and variant if set ie en-us-vg
				string country = javaLocaleObject.Call<string>("getCountry");
				if (!String.IsNullOrEmpty(country))
				{
					// For example, language "en" with country "US" gives "en-US". A variant is
					// then appended the same way.
					result = result + "-" + country;
				}
				string variant = javaLocaleObject.Call<string>("getVariant");
				if (!String.IsNullOrEmpty(variant))
				{
					result = result + "-" + variant;
				}
			}
		}
		catch (Exception exp)
		{
			// Any failure, such as running without an Android JVM, leaves result null, which makes
			// GetLocale use the culture fallback.
			SwrveLog.LogWarning("Couldn't get the device language, make sure you are running on an Android device: " + exp.ToString());
		}
		
		return result;
	}
}
