/*
 * Orders download priority from lowest up to a blocking level; declaration order gives the values
 * 0 to 3.
 */
using System.Runtime.Versioning;

public enum DownloadPriority
{
    Low,
    Normal,
    High,
    Blocker
}
