// Stand-in for Stan's Assets' App Store billing (IOSInAppPurchaseManager and its results): lists products with no price, every purchase ends unpaid.
using System;
using System.Collections.Generic;
using Plugins;
using SA.Common.Models;
using SA.Common.Pattern;

public class IOSInAppPurchaseManager : Singleton<IOSInAppPurchaseManager>
{
    public static Action<Result> OnStoreKitInitComplete = delegate { };
    public static Action<IOSStoreKitResult> OnTransactionComplete = delegate { };
    public static Action<IOSStoreKitRestoreResult> OnRestoreComplete = delegate { };

    static bool mNextPurchasePaid;
    static int mPurchaseCount;

    List<string> mProductIds = new List<string>();
    List<IOSProductTemplate> mProducts = new List<IOSProductTemplate>();

    public List<IOSProductTemplate> Products { get { return mProducts; } }

    // For tests only: the next purchase ends paid. Nothing else can make a purchase succeed.
    public static void SucceedNextPurchaseForTest()
    {
        mNextPurchasePaid = true;
    }

    public void AddProductId(string productId)
    {
        if (!mProductIds.Contains(productId))
            mProductIds.Add(productId);
    }

    // Lists the added products; the store's prices are unknown here, so the price text is "-".
    public void LoadStore(bool forceLoad)
    {
        mProducts.Clear();
        foreach (var id in mProductIds)
            mProducts.Add(new IOSProductTemplate() { Id = id, LocalizedPrice = "-", CurrencyCode = "", Price = 0 });
        StandInRunner.Later(0, () => OnStoreKitInitComplete(new Result(true)));
    }

    // Ends unpaid (failed) unless a test asked for a paid one.
    public void BuyProduct(string productId)
    {
        var result = new IOSStoreKitResult(productId, InAppPurchaseState.Failed, null, null);
        if (mNextPurchasePaid)
        {
            mNextPurchasePaid = false;
            int n = ++mPurchaseCount;
            result = new IOSStoreKitResult(productId, InAppPurchaseState.Purchased, "test-receipt-" + n, "test-transaction-" + n);
        }
        StandInRunner.Later(0, () => OnTransactionComplete(result));
    }

    // Finds nothing to restore.
    public void RestorePurchases()
    {
        StandInRunner.Later(0, () => OnRestoreComplete(new IOSStoreKitRestoreResult()));
    }
}

public class IOSProductTemplate
{
    public string Id;
    public string LocalizedPrice;
    public string CurrencyCode;
    public float Price;
}

public enum InAppPurchaseState
{
    Purchased,
    Restored,
    Failed,
}

public class IOSStoreKitResult : Result
{
    string mProductIdentifier;
    InAppPurchaseState mState;
    string mReceipt;
    string mTransactionIdentifier;

    public IOSStoreKitResult(string productIdentifier, InAppPurchaseState state, string receipt, string transactionIdentifier)
        : base(state != InAppPurchaseState.Failed)
    {
        mProductIdentifier = productIdentifier;
        mState = state;
        mReceipt = receipt;
        mTransactionIdentifier = transactionIdentifier;
    }

    public string ProductIdentifier { get { return mProductIdentifier; } }
    public InAppPurchaseState State { get { return mState; } }
    public string Receipt { get { return mReceipt; } }
    public string TransactionIdentifier { get { return mTransactionIdentifier; } }
}

public class IOSStoreKitRestoreResult : Result
{
}
