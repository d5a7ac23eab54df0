using System;
using System.Collections.Generic;

namespace GunStrider
{
    /// <summary>
    /// A store's in-app billing (GooglePlayIAP, AppStoreIAP).
    /// </summary>
    public interface IGunInAppPurchase
    {
        StoreType Store { get; }
        void Init(Action<bool> callback);
        void ListProducts(Action<List<IAPProductData>> callback);
        // payload is the server key from PurchasePrepare.
        void Purchase(string productId, string payload, Action<IAPPurchaseResult> callback);
        void Consume(string productId, Action<bool> callback);
        void Restore(Action<List<IAPPurchaseResult>> callback);
    }
}
