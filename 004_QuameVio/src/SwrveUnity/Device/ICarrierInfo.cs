/*
 * Carrier name, ISO country code and carrier code, as strings.
 */
namespace SwrveUnity.Device {
    
    // Mirrors android TelephonyManager class
    public interface ICarrierInfo
    {
        string GetName();
        string GetIsoCountryCode();
        string GetCarrierCode();
    }
}
