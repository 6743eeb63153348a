/// <summary>
/// Values shared by the remote settings and the analytics.
/// </summary>
public static class Constants
{
	/// <summary>
	/// The cohort name of an A/B test's control group.
	/// </summary>
	public const string CONTROL = "CONTROL";
}
