using UnityEngine;

/// <summary>
/// This instance of ScriptableObject is used to store public settings for this specific module.
/// </summary>
public class LogItSettings : ScriptableObject
{
	#region PROPERTIES

	/// <summary>
	/// These flags are read on every log call; the per-kind flags mute a kind in all builds, the
	/// last three by build type.
	/// </summary>
	public bool MuteInEditor;
	public bool MuteForDebugBuilds;
	public bool MuteLogs;
	public bool MuteWarnings;
	public bool MuteGarth;
	public bool MuteJones;
	public bool MuteJohnny;
	public bool MuteMukul;
	public bool MuteTom;
	public bool MuteDavid;
	/// <summary>
	/// Release builds are muted by default, so logs and warnings stay out of shipped builds unless
	/// this is cleared.
	/// </summary>
	public bool MuteForReleaseBuilds = true;
	public Color GarthColor = new Color( 0.5f, 0.5f, 0f, 1f );
	public Color TomColor = new Color( 0.65f, 0.17f, 0.17f, 1f );
	public Color MukulColor = new Color( 0f, 0.5f, 0.5f, 1f );
	public Color JonesColor = Color.green;
	public Color JohnnyColor = Color.cyan;
	public Color DavidColor = Color.blue;
	
	#endregion
}
