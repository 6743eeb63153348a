namespace Sony
{
	#region using directives
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	#endregion

	/// <summary>
	/// This class handles logging for the GarriVan Library by host application.
	/// Logs can be categorized with display options using the differnt GarriVan specific methods.
	/// </summary>
	public class GarriVan : MonoBehaviour
	{
		/// <summary>
		/// This enum defines the level of logging for each category of logs.
		/// </summary>
		public enum GarriVanLevel
		{
			/// <summary>
			///   <para>Disables all logging.</para>
			/// </summary>
			DISABLED	 = 0,

			/// <summary>
			///   <para>Can only see errors.</para>
			/// </summary>
			ERROR		 = 1,

			/// <summary>
			///   <para>Can see warnings and errors</para>
			/// </summary>
			WARNING		 = 2,

			/// <summary>
			///   <para>Default option. Display all logs.</para>
			/// </summary>
			LOG			 = 3,
		}

		/// <summary>
		/// Displays logs based on the log level.
		/// </summary>
		public GarriVanLevel logLevel;

		/// <summary>
		/// References internal private GarriVan instance.
		/// </summary>
		private static GarriVan instance;

		/// <summary>
		/// This parameter initializes the text highlight color for logs in the Unity Editor.
		/// </summary>
		public Color highlight;

		/// <summary>
		/// This parameter chooses whether or not to show the advertising category of logs.
		/// </summary>
		public bool logAdvertising;

		/// <summary>
		/// This parameter chooses whether or not to show the analytics category of logs.
		/// </summary>
		public bool logAnalytics;

		/// <summary>
		/// This parameter chooses whether or not to show the gameconstants category of logs.
		/// </summary>
		public bool logGameConstants;

		/// <summary>
		/// This parameter chooses whether or not to show the IAP category of logs.
		/// </summary>
		public bool logIapVerification;

		/// <summary>
		/// This parameter chooses whether or not to show the LiveOps category of logs.
		/// </summary>
		public bool logLiveOps;

		/// <summary>
		/// This parameter chooses whether or not to show the local notifications category of logs.
		/// </summary>
		public bool logLocalNotifications;

		/// <summary>
		/// This parameter chooses whether or not to show the transnotifications category of logs.
		/// </summary>
		public bool logTransNotifications;

		/// <summary>
		/// This references the platform the app runs on. Certain styling may vary between iOS, Android and Unity Editor.
		/// </summary>
		[HideInInspector] public bool isEditor = false;

		/// <summary>
		/// Specifies the finger sequence that needs to be tapped for forced logging to begin.
		/// </summary>
		private int[] forceLoggingSeq = { 4, 3, 2, 3, 4 };

		/// <summary>
		/// This method makes sure all game objects can reference the GarriVan instance
		/// to allow for logging. If an instance already exists, nothing is changed.
		/// </summary>
		public void Init()
		{
			// Ensure the instance is available to all game objects that need a reference to GarriVan.
			if (instance != null)
				return;

			// Set this GarriVan object to the current instance.
			instance = this;

			// Enable all logs if the 4-3-2-3-4 finger sequence is tapped within the first minute of the gameplay.
			StartCoroutine(StandbyForForcedLogging());
		}

		/// <summary>
		/// This attribute can be used to hide GarriVan logs in devices and the editor caused by other objects or delegates.
		/// </summary>
		public Func<object, bool> isLogSourceIgnored;

		/// <summary>
		/// This functions standbys for forced logging to begin. Forced logging is enabled when the
		/// 4-3-2-3-4 finger sequence is tapped within the first minute of gameplay.
		/// </summary>
		private IEnumerator StandbyForForcedLogging()
		{
			// Index of the next expected finger count in forceLoggingSeq. It stays in 0..Length,
			// because the loop breaks as soon as it equals Length.
			int fingerCount = 0;

			// Time.time counts seconds since startup. After 60 the loop ends and logging stays as
			// configured, whatever progress was made.
			while (Time.time < 60.0f)
			{
				// If a user is pressing one or more fingers onto the screen...
				if (Input.touchCount > 0)
				{
					// The count is read 0.2 seconds after a touch is first seen, so fingers that
					// land a little apart can settle before they are compared with the sequence.
					yield return new WaitForSeconds (0.2f);

					// Once 1 finger is pressed, reset the count to start the sequence monitoring again.
					// This is so that forced logging can recur until the full sequence is entered correctly.
					if (Input.touchCount == 1)
						fingerCount = 0;
					// If the number of fingers pressed is equal to the next one in the specified
					// forced logging finger sequence, iterate to the next value in the sequence to monitor the pattern.
					else if (Input.touchCount == forceLoggingSeq[fingerCount])
						fingerCount++;
				}

				// If the forced logging finger sequence is completed correctly within the first minute of gameplay...
				if (fingerCount == forceLoggingSeq.Length)
				{
					// Enable full logging.
					ForceLogging();

					// Stop moitoring the coroutine progress.
					break;
				}

				// Wait one frame, so the check runs once per frame instead of blocking.
				yield return null;
			}
		}

		/// <summary>
		/// This function enables full GarriVan logging for all categories. This function is only called if
		/// the 4-3-2-3-4 finger sequence is tapped to the screen within the first minute of gameplay.
		/// </summary>
		private void ForceLogging ()
		{
			// Log to the user that all logs are enabled.
			Debug.Log(instance.FormatText(this, "\n\n\nGarriVan Override: All logs enabled.\n\n\n"));

			// Enable and display all possible logs.
			logLevel = GarriVanLevel.LOG;
			// Every category switch is turned on here, even ones the inspector left off, so that
			// the override shows all categories.
			logAdvertising = true;
			logAnalytics = true;
			logGameConstants = true;
			logIapVerification = true;
			logLiveOps = true;
			logLocalNotifications = true;
			logTransNotifications = true;
		}

		/// <summary>
		/// This function logs all GarriVan logs to the editor and devices.
		/// </summary>
		public static void Log(object source, string text)
		{
			// Every entry point needs Init to have run first. Until then, calls only emit this
			// warning and drop the message.
			if (instance == null)
			{
				Debug.LogWarning("GarriVan is being called, but instance is null.");
				return;
			}

			// Plain logs pass only at LOG (3), the highest level.
			if ((int)instance.logLevel < (int)GarriVanLevel.LOG)
				return;

			// Hide logs that come from other objects or delegates.
			if (instance.isLogSourceIgnored != null && instance.isLogSourceIgnored(source))
				return;

			Debug.Log(instance.FormatText(source, text));
		}

		/// <summary>
		/// This function logs all GarriVan warning logs to the editor and devices.
		/// </summary>
		public static void Warning(object source, string text)
		{
			if (instance == null)
			{
				Debug.LogWarning("GarriVan is being called, but instance is null.");
				return;
			}

			// Warnings pass at WARNING (2) or LOG (3).
			if((int)instance.logLevel < (int)GarriVanLevel.WARNING)
				return;

			// Hide logs that come from other objects or delegates.
			if(instance.isLogSourceIgnored != null && instance.isLogSourceIgnored(source))
				return;

			Debug.LogWarning(instance.FormatText(source, text));
		}

		/// <summary>
		/// This function logs all GarriVan error logs to the editor and devices.
		/// </summary>
		public static void Error(object source, string text)
		{
			if (instance == null)
			{
				Debug.LogWarning("GarriVan is being called, but instance is null.");
				return;
			}

			// Errors pass at every level except DISABLED. Unlike Log and Warning, they do not
			// consult isLogSourceIgnored.
			if ((int)instance.logLevel < (int)GarriVanLevel.ERROR)
				return;

			Debug.LogError(instance.FormatText(source, text));
		}

		/// <summary>
		/// This function formats the text for logs sent to the console.
		/// </summary>
		private string FormatText(object source, string text)
		{
			// Shortens the source name by removing every "Sony (" and every ")". For example,
			// "Sony (Ads)" becomes "Ads". Any other parentheses in the name lose only their
			// closing bracket. A null source throws here.
			string name = source.ToString().Replace("Sony (", "").Replace(")", "");
	
			if (isEditor)
			{
				// Convert the highlight color to hexcode.
				string hexColor = ColorUtility.ToHtmlStringRGB(highlight);
				// Rich-text colour and bold tags are added only in the editor. The colour is RGB
				// hex without alpha, so red gives "<color=#FF0000><b>[Ads]</b></color>".
				name = "<color=#" + hexColor + "><b>[" + name + "]</b></color>";
				return name + "   " + text + "\n";
			}
			else
			{
				// On devices there is no markup. The tag goes on its own line, after a leading
				// newline, so it stands apart in device log output.
				name = "\n[" + name + "]";
				return name + "\n" + text;
			}
		}
	}
}
