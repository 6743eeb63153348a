using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Analytics;
#pragma warning disable 1587

/// <summary>
/// The purpose of this module is to provide a consistent way to log errors, warnings, and messages to Unity's Debug Console.
/// Debug.Log and Debug.LogWarning can be toggled on/off globally. LogError will always be executed.
/// </summary>
public static class LogIt
{
	/// <summary>
	/// Invoked whenever an Error (which always gets logged regardless of mute settings) is logged.
	/// Note: This method may be invoked from a NON-main thread.
	/// </summary>
	[PublicAPI]
	public static Action<string> ErrorEvent;
	
	/// <summary>
	/// Invoked whenever a Log (or Warn, or other type that is NOT an error) gets logged.
	/// Note: This method may be invoked from a NON-main thread.
	/// </summary>
	[PublicAPI]
	public static Action<string> LogEvent;
	
	#region FIELDS
	
	private const string CustomEventKey = "error";
	private const string ClassNameKey = "class";
	private const string MessageKey = "message";
	
	private static readonly StringBuilder ColorStringBuilder = new StringBuilder(8);
	private static LogItSettings _settingsBackingField;
	
	#endregion
	
	#region ERRORS
	
	[PublicAPI]
	public static void Error(object reporter, string errorMessage)
	{
		// Passing a string as reporter uses that string itself as the class name.
		Error(GetClassName(reporter), errorMessage);
	}
	
	[PublicAPI]
	public static void Error(string className, string errorMessage)
	{
		Error(errorMessage, className, null);
	}
	
	/// <summary>
	/// Developer must use this method when any impossible scenarios occur.
	/// </summary>
	[PublicAPI]
	public static void Error(string errorMessage, object context, Dictionary<string, object> parameters)
	{
		string className = GetClassName(context);
		// An empty message stops here, before analytics or either event is raised.
		if (string.IsNullOrEmpty(errorMessage))
		{
			Debug.LogError(Time.frameCount + " Cannot log error properly. Missing error to log.");
			return;
		}
		
		string errMsg = className + ": " + errorMessage;

		if (parameters != null)
		{
			foreach (var kvp in parameters)
			{
				errMsg = errMsg + "\n" + kvp.Key + ": " + kvp.Value;
			}
		}
		
		// Errors skip every mute check: they always reach the console, analytics and both events,
		// and LogEvent sees errors as well as logs.
		Debug.LogError(errMsg);

		// The analytics payload is a copy, so adding the class, message and version keys never
		// changes the caller's dictionary; a caller key named "class", "message" or "version" is
		// overwritten here.
		var dict = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
		if (!string.IsNullOrEmpty(className))
		{
			dict[ClassNameKey] = className;
		}

		dict[MessageKey] = errorMessage;

		string version = Application.version;
		// An empty version is sent as the text "null" so the event always carries a version value.
		if (string.IsNullOrEmpty(version))
		{
			version = "null";
		}

		dict["version"] = version;
		
		Analytics.CustomEvent(CustomEventKey, dict);
			
		if (ErrorEvent != null)
		{
			ErrorEvent(errMsg);
		}
		
		if (LogEvent != null)
		{
			LogEvent(errMsg);
		}
	}

	[PublicAPI]
	public static void ErrorFormat(string className, string format, params object[] args)
	{
		if (string.IsNullOrEmpty(format))
		{
			Debug.LogError("Cannot log error properly. Missing error to log.");
			return;
		}

		Error(className, string.Format(format, args));
	}
	
	#endregion
	#region WARNINGS

	[PublicAPI]
	public static void Warn(object message)
	{
		if (MuteWarnings)
		{
			return;
		}

		Debug.LogWarning(message);

		if (LogEvent != null)
		{
			// Warn(object) with a null message is passed on as the text "null".
			LogEvent(message == null ? "null" : message.ToString());
		}
	}

	public static void Warn(object sender, string message)
	{
		if (!MuteWarnings)
		{
			Warn(GetClassName(sender), message);
		}
	}
	
	[PublicAPI]
	public static void Warn(string className, string message)
	{
		if (!MuteWarnings)
		{
			string msg = Time.frameCount + " " + className + ": " + message;
			Debug.LogWarning(msg);
			
			if (LogEvent != null)
			{
				LogEvent(msg);
			}
		}
	}

	[PublicAPI]
	public static void WarnFormat(string className, string format, params object[] args)
	{
		if (!MuteWarnings)
		{
			// Only the formatted text goes to the console here, without the class name; LogEvent
			// gets the class-prefixed text.
			Debug.LogWarningFormat(format, args);

			if (LogEvent != null)
			{
				LogEvent(className + ": " + string.Format(format, args));
			}
		}
	}

	#endregion

	#region LOGGING
	[PublicAPI]
	public static void Log(object message)
	{
		if ( !MuteLogs )
		{
			Debug.Log( message );

			if ( LogEvent != null )
			{
				// The same applies to Log(object): a null message is passed on as "null".
				LogEvent( message == null ? "null" : message.ToString() );
			}
		}
	}

	[PublicAPI]
	public static void Log(object senderType, string message)
	{
		if (!MuteLogs)
		{
			string className = GetClassName(senderType);
			string msg = Time.frameCount + " " + className + ": " + message;
			Debug.Log(msg);
			
			if (LogEvent != null)
			{
				LogEvent(msg);
			}
		}
	}

	public static void Log( object message, Color color )
	{
		if (!MuteLogs)
		{
			// A null message becomes a single space so the colour tags still wrap some text.
			string msg = message == null ? " " : message.ToString();
			string colorString = GetHexColorString( color );

			msg = "<color=#" + colorString + ">" + msg + "</color>";
			Debug.Log( msg );
			
			if (LogEvent != null)
			{
				LogEvent(msg);
			}
		}
	}

	[PublicAPI]
	public static void Log(object senderType, string message, Color color)
	{
		if (!MuteLogs)
		{
			string className = GetClassName(senderType);
			string msg = Time.frameCount + " " + className + ": " + message;
			
			string colorString = GetHexColorString( color );
			msg = "<color=#" + colorString + ">" + msg + "</color>";
			Debug.Log(msg);
			
			if (LogEvent != null)
			{
				LogEvent(msg);
			}
		}
	}

	public static void LogFormat( string format, params object[] args )
	{
		if ( !MuteLogs )
		{
			Debug.LogFormat( format, args );

			if ( LogEvent != null )
			{
				LogEvent( string.Format( format, args ) );
			}
		}
	}

	#endregion
	#region DEVELOPER LOGS

	[PublicAPI]
	public static void Garth(object sender, string message)
	{
		if (!MuteGarth)
		{
			Garth(GetClassName(sender), message);
		}
	}

	[PublicAPI]
	public static void Garth(string sender, string message)
	{
		if (!MuteGarth)
		{
			string msg = GarthKey + sender + ": " + message;
			Debug.Log(msg);
			
			if (LogEvent != null)
			{
				LogEvent(msg);
			}
		}
	}
	
	[PublicAPI]
	public static void Mukul(string message, object reporter = null)
	{
		if (!MuteMukul)
		{
			string logMsg;
			if ( reporter == null )
			{
				logMsg = MukulKey + message;
			}
			else
			{
				logMsg = MukulKey + GetClassName(reporter) + ": " + message;
			}

			// The reporter is passed as context only when it is a UnityEngine.Object; otherwise
			// the context is null.
			Debug.Log( logMsg, reporter as UnityEngine.Object );
			
			if (LogEvent != null)
			{
				LogEvent(logMsg);
			}
		}
	}

	[PublicAPI]
	public static void Tom(string message, object reporter = null)
	{
		if ( MuteTom )
		{
			return;
		}

		string logMsg;
		if ( reporter == null )
		{
			logMsg = TomKey + message;
		}
		else
		{
			logMsg = TomKey + GetClassName(reporter) + ": " + message;
		}

		Debug.Log( logMsg, reporter as UnityEngine.Object );
			
		if (LogEvent != null)
		{
			LogEvent(logMsg);
		}
	}
	
	[PublicAPI]
	public static void Jones(string message, object reporter = null)
	{
		if (!MuteJones)
		{
			string logMsg;
			if ( reporter == null )
			{
				logMsg = JonesKey + message;
			}
			else
			{
				logMsg = JonesKey + GetClassName(reporter) + ": " + message;
			}

			Debug.Log( logMsg, reporter as UnityEngine.Object );
			
			if (LogEvent != null)
			{
				LogEvent(logMsg);
			}
		}
	}
	
	[PublicAPI]
	public static void David(string message, object reporter = null)
	{
		if (!MuteDavid)
		{
			string logMsg;
			if ( reporter == null )
			{
				logMsg = DavidKey + message;
			}
			else
			{
				logMsg = DavidKey + GetClassName(reporter) + ": " + message;
			}

			Debug.Log( logMsg, reporter as UnityEngine.Object );
			
			if (LogEvent != null)
			{
				LogEvent(logMsg);
			}
		}
	}
	
	[PublicAPI]
	public static void Johnny(string message, object reporter = null)
	{
		if ( MuteJohnny )
		{
			return;
		}

		string logMsg;
		if ( reporter == null )
		{
			logMsg = JohnnyKey + message;
		}
		else
		{
			logMsg = JohnnyKey + GetClassName(reporter) + ": " + message;
		}

		Debug.Log( logMsg, reporter as UnityEngine.Object );
			
		if (LogEvent != null)
		{
			LogEvent(logMsg);
		}
	}

	#endregion
	
	#region PRIVATE
	static string GetClassName(object reporter)
	{
		if (reporter == null)
		{
			return "null";
		}
		
		string debugStr = reporter as string;
		if (debugStr != null)
		{
			return debugStr;
		}

		// The full type name is cut after its last dot, so "A.B.Foo" becomes "Foo"; nested types
		// keep their "+" part.
		string name = reporter.GetType().ToString();
		if (name.Contains("."))
		{
			int index = name.LastIndexOf(".", StringComparison.Ordinal);
			if (index < name.Length)
			{
				name = name.Substring(index + 1);
			}
		}

		// A name with no dot is returned whole.
		return name;
	}
	
	static string GetHexColorString( Color c )
	{
		// Each channel is scaled to 0..255 and clamped, so out-of-range colour values still give
		// two hex digits, e.g. r 0.5 becomes 128, "80".
		int r = Mathf.Clamp( Mathf.RoundToInt( c.r * 255f ), 0, 255 );
		int g = Mathf.Clamp( Mathf.RoundToInt( c.g * 255f ), 0, 255 );
		int b = Mathf.Clamp( Mathf.RoundToInt( c.b * 255f ), 0, 255 );
		int a = Mathf.Clamp( Mathf.RoundToInt( c.a * 255f ), 0, 255 );

		// The shared builder is reset before use; it holds 8 characters, RRGGBBAA.
		ColorStringBuilder.Length = 0;
		ColorStringBuilder.Append( r.ToString( "X2" ) );
		ColorStringBuilder.Append( g.ToString( "X2" ) );
		ColorStringBuilder.Append( b.ToString( "X2" ) );
		ColorStringBuilder.Append( a.ToString( "X2" ) );

		// Because the builder is static and shared, concurrent calls from other threads can mix
		// their digits.
		return ColorStringBuilder.ToString();
	}

	private static LogItSettings Settings
	{
		get
		{
			if (_settingsBackingField == null)
			{
				// Try to find in the Resources folder.
				_settingsBackingField = Resources.Load<LogItSettings>("LogItSettings");

				// If STILL not found, create a new one but don't save it.
				if (_settingsBackingField == null)
				{
					// A fresh instance uses the field defaults in LogItSettings, which mute
					// release builds only.
					_settingsBackingField = ScriptableObject.CreateInstance<LogItSettings>();
				}
			}

			return _settingsBackingField;
		}
	}
	
	/// <summary>
	/// Mutes (or unmutes) every kind of message but errors at once, through the per-kind flags of the settings.
	/// </summary>
	[PublicAPI]
	public static bool MuteNonErrors
	{
		get { return Settings.MuteLogs && Settings.MuteWarnings; }
		set { Settings.MuteLogs = Settings.MuteWarnings = Settings.MuteGarth = Settings.MuteTom = Settings.MuteMukul = Settings.MuteJones = Settings.MuteJohnny = Settings.MuteDavid = value; }
	}
	private static bool MuteLogs
	{
		get
		{
			// Use bools as defaults if referenced from another C# file unexpectedly
			if (Settings == null)
			{
				return false;
			}

			// The per-kind flag wins first; otherwise the build type decides, checked in the order
			// editor, debug build, release.
			if (Settings.MuteLogs)
			{
				return true;
			}
			if (Application.isEditor)
			{
				return Settings.MuteInEditor;
			}
			if (Debug.isDebugBuild)
			{
				return Settings.MuteForDebugBuilds;
			}
			return Settings.MuteForReleaseBuilds;
		}
	}

	private static bool MuteWarnings
	{
		get
		{
			// Use bools as defaults if referenced from another C# file unexpectedly
			if (Settings == null)
			{
				return false;
			}

			if (Settings.MuteWarnings)
			{
				return true;
			}
			if (Application.isEditor)
			{
				return Settings.MuteInEditor;
			}
			if (Debug.isDebugBuild)
			{
				return Settings.MuteForDebugBuilds;
			}
			return Settings.MuteForReleaseBuilds;
		}
	}

	private static bool MuteGarth
	{
		get
		{
			// Use bools as defaults if referenced from another C# file unexpectedly
			if (Settings == null)
			{
				return false;
			}

			if (Settings.MuteGarth)
			{
				return true;
			}
			if (Application.isEditor)
			{
				return Settings.MuteInEditor;
			}
			if (Debug.isDebugBuild)
			{
				return Settings.MuteForDebugBuilds;
			}
			return Settings.MuteForReleaseBuilds;
		}
	}

	private static bool MuteTom
	{
		get
		{
			// Use bools as defaults if referenced from another C# file unexpectedly
			if (Settings == null)
			{
				return false;
			}

			if (Settings.MuteTom)
			{
				return true;
			}
			if (Application.isEditor)
			{
				return Settings.MuteInEditor;
			}
			if (Debug.isDebugBuild)
			{
				return Settings.MuteForDebugBuilds;
			}
			return Settings.MuteForReleaseBuilds;
		}
	}
	
	private static bool MuteJones
	{
		get
		{
			// Use bools as defaults if referenced from another C# file unexpectedly
			if (Settings == null)
			{
				return false;
			}

			if (Settings.MuteJones)
			{
				return true;
			}
			if (Application.isEditor)
			{
				return Settings.MuteInEditor;
			}
			if (Debug.isDebugBuild)
			{
				return Settings.MuteForDebugBuilds;
			}
			return Settings.MuteForReleaseBuilds;
		}
	}

	private static bool MuteMukul
	{
		get
		{
			// Use bools as defaults if referenced from another C# file unexpectedly
			if (Settings == null)
			{
				return false;
			}

			if (Settings.MuteMukul)
			{
				return true;
			}
			if (Application.isEditor)
			{
				return Settings.MuteInEditor;
			}
			if (Debug.isDebugBuild)
			{
				return Settings.MuteForDebugBuilds;
			}
			return Settings.MuteForReleaseBuilds;
		}
	}
	
	private static bool MuteDavid
	{
		get
		{
			// Use bools as defaults if referenced from another C# file unexpectedly
			if (Settings == null)
			{
				return false;
			}

			if (Settings.MuteDavid)
			{
				return true;
			}
			if (Application.isEditor)
			{
				return Settings.MuteInEditor;
			}
			if (Debug.isDebugBuild)
			{
				return Settings.MuteForDebugBuilds;
			}
			return Settings.MuteForReleaseBuilds;
		}
	}
	
	private static bool MuteJohnny
	{
		get
		{
			// Use bools as defaults if referenced from another C# file unexpectedly
			if (Settings == null)
			{
				return false;
			}

			if (Settings.MuteJohnny)
			{
				return true;
			}
			if (Application.isEditor)
			{
				return Settings.MuteInEditor;
			}
			if (Debug.isDebugBuild)
			{
				return Settings.MuteForDebugBuilds;
			}
			return Settings.MuteForReleaseBuilds;
		}
	}

	private static string GarthKey
	{
		get
		{
			// Each prefix is rebuilt on every call so colour changes in the settings show at once.
			return "<b><color=#" + GetHexColorString(Settings == null ? Color.white : Settings.GarthColor) + ">Avery:</color></b> ";
		}
	}

	private static string MukulKey
	{
		get
		{
			return "<b><color=#" + GetHexColorString(Settings == null ? Color.white : Settings.MukulColor) + ">Rowan:</color></b> ";
		}
	}

	private static string TomKey
	{
		get
		{
			return "<b><color=#" + GetHexColorString(Settings == null ? Color.white : Settings.TomColor) + ">Quinn:</color></b> ";
		}
	}

	private static string JohnnyKey
	{
		get
		{
			return "<b><color=#" + GetHexColorString(Settings == null ? Color.white : Settings.JohnnyColor) + ">Sasha:</color></b> ";
		}
	}
	
	private static string JonesKey
	{
		get
		{
			return "<b><color=#" + GetHexColorString(Settings == null ? Color.white : Settings.JonesColor) + ">Morgan:</color></b> ";
		}
	}

	private static string DavidKey
	{
		get
		{
			return "<b><color=#" + GetHexColorString(Settings == null ? Color.white : Settings.DavidColor) + ">Elliot:</color></b> ";
		}
	}
	
	#endregion
}
