/*
 * Connects a list of in-app products to Unity IAP. The constructor registers each product's id and
 * type with a configuration builder. It then starts initialization with this object as the
 * listener. When initialization succeeds, the store controller and extensions are kept in fields.
 * Failures are only logged. ProcessPurchase returns Complete for every purchase.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class SmurfStoreListener : IStoreListener {

    private IStoreController m_controller;
    private IExtensionProvider m_extensions;

    /// <summary>
    /// The iaps array must not be null. Initialization is asynchronous, so m_controller stays null
    /// until OnInitialized runs.
    /// </summary>
    public SmurfStoreListener (SingleIap[] iaps) {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 0; i < iaps.Length; i++) {
            builder.AddProduct(iaps[i].productId, iaps[i].productType);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized (IStoreController controller, IExtensionProvider extensions) {
        m_controller = controller;
        m_extensions = extensions;

        Debug.Log("Got m_controller " + m_controller + " and m_extensions " + m_extensions);
    }

    public  void OnInitializeFailed(InitializationFailureReason error) {
        LogIt.Error("SmurfStoreListener", "OnInitializeFailed received error " + error);
    }

    public  void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
        LogIt.Error("SmurfStoreLIstener", "OnPurchaseFailed purchasing " + i.definition.id + ". Received reason " + p);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        Debug.LogWarning("TODO: We should actually award items and save game before returning complete!");
        return PurchaseProcessingResult.Complete;
    }
}
