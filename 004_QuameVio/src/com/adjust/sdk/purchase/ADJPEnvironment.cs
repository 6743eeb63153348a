/*
 * Names the two environments the purchase code can target, Sandbox and Production.
 */
namespace com.adjust.sdk.purchase
{
    public enum ADJPEnvironment
    {
        Sandbox,
        Production
    }
}
