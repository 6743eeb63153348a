using Strings = System.String;

namespace SwrveUnity
{
    /// <summary>
    /// Cloud stack to target
    /// </summary>
    public enum Stack
    {
        /// <summary>
        /// US is listed first, so it is the value of an unset Stack field.
        /// </summary>
        US,

        EU
    };
}
