namespace SwrveUnity.Helpers
{
    /// <summary>
    /// Kind of error deduced from a web request result.
    /// </summary>
    public enum WwwDeducedError
    {
        /// <summary>
        /// NoError is zero, so an unset WwwDeducedError value reads as no error.
        /// </summary>
        NoError,
        NetworkError,
        ApplicationErrorHeader,
        ApplicationErrorBody
    }
}
