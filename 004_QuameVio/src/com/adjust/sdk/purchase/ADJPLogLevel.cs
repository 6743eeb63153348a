/*
 * Log severities rising from Verbose at 1 to Assert at 6; there is no zero value.
 */
namespace com.adjust.sdk.purchase
{
	public enum ADJPLogLevel
    {
        Verbose = 1,
        Debug = 2,
        Info = 3,
        Warn = 4,
        Error = 5,
        Assert = 6
    }
}
