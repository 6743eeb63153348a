using UnityEngine;

/// <summary>
/// The version of the running build, as the store knows it.
/// </summary>
public static class CurrentBundleVersion
{
	public static string version
	{
		get { return Application.version; }
	}
}
