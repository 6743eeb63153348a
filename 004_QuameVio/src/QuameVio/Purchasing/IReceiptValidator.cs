using System;
using UnityEngine.Purchasing;
using SwrveUnity.IAP;

namespace QuameVio.Purchasing
{
    /// <summary>
    /// Services of receipt validator.
    /// </summary>
    public interface IReceiptValidator
    {
        /// <summary>
        /// Validate the specified product and handle validation complete callback
        /// </summary>
        /// <param name="validatingProduct">Validating product.</param>
        /// <param name="handleValidationComplete">Handle validation complete.</param>
        void Validate(Product validatingProduct, Action<bool, Product> handleValidationComplete);

        /// <summary>
        /// Cancels any ongoing validation request.
        /// </summary>
        void CancelRequest();
    }
}
