namespace SwrveUnity.IAP
{
    /// <summary>
    /// Exposes a store receipt to callers only in its base64 form.
    /// </summary>
    public interface IapReceipt
    {
        // Return the base64 encoded receipt. 
        // This is used to process the receipt on server.
        string GetBase64EncodedReceipt();
    }
}
