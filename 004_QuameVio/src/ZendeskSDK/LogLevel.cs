/*
 * Log verbosity from least to most output: Error 0 through Verbose 4.
 */
namespace ZendeskSDK
{
	public enum LogLevel
	{
		Error,
		Warn,
		Info,
		Debug,
		Verbose
	}
}
