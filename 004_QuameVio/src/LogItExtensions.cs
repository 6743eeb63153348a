/// <summary>
/// LogIt's calls on the reporting object itself (this.Error(...)).
/// </summary>
public static class LogItExtensions
{
    public static void Error(this object reporter, string message)
    {
        LogIt.Error(reporter, message);
    }

    public static void Warn(this object reporter, string message)
    {
        LogIt.Warn(reporter, message);
    }

    public static void Garth(this object reporter, string message)
    {
        LogIt.Garth(reporter, message);
    }
}
