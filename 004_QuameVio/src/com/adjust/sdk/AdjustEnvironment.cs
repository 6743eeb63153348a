/*
 * Adjust SDK environment choice; Sandbox is 0 and the default.
 */
namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox = 0,
		Production
	}
}
