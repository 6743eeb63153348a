using System;
using QuameVio.Purchasing;
using UnityEngine.Purchasing;

namespace QuameVio.Lannodex
{
    public class SmurfsReceiptValidator : IReceiptValidator
    {

        public void Validate(Product validatingProduct, Action<bool, Product> handleValidationComplete)
        {
            // Purchase processing is handled by the Controller, so we MUST call
            // handleValidationComplete() every time we're coming out.
            if (handleValidationComplete == null)
            {
                LogIt.Error(this, "Cannot announce validation results.");
                return;
            }

            // This callback will be triggered by the verification service. We need a Unity Action delegate,
            // so create that callback, wrap/close handleValidationComplete:
            Action<bool> complete = (isValid) => handleValidationComplete(isValid, validatingProduct);
            Sony.IapVerification.Instance.Verify(validatingProduct, complete);
        }

        public void CancelRequest()
        {
            // Cancelling only sets a flag on the shared verifier, so it affects whatever
            // verification is currently running.
            Sony.IapVerification.Instance.DoCancelRequest = true;
        }
    }
}
