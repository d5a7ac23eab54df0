// Stand-in for Stan's Assets' Google Play billing (AndroidInAppPurchaseManager and its results): lists products with no price, every purchase ends unpaid.
using System;
using System.Collections.Generic;
using Plugins;
using SA.Common.Pattern;

public class AndroidInAppPurchaseManager : Singleton<AndroidInAppPurchaseManager>
{
    public static Action<BillingResult> ActionBillingSetupFinished = delegate { };
    public static Action<BillingResult> ActionRetrieveProducsFinished = delegate { };
    public static Action<BillingResult> ActionProductPurchased = delegate { };
    public static Action<BillingResult> ActionProductConsumed = delegate { };

    static bool mNextPurchasePaid;
    static int mPurchaseCount;

    List<string> mSKUs = new List<string>();
    AndroidInventory mInventory = new AndroidInventory();

    public static AndroidInAppPurchaseManager Client { get { return Instance; } }

    public AndroidInventory Inventory { get { return mInventory; } }

    // For tests only: the next purchase ends paid. Nothing else can make a purchase succeed.
    public static void SucceedNextPurchaseForTest()
    {
        mNextPurchasePaid = true;
    }

    // Host.Reset destroys this object: the app's process ends, and with it the listeners it registered.
    void OnDestroy()
    {
        ActionBillingSetupFinished = delegate { };
        ActionRetrieveProducsFinished = delegate { };
        ActionProductPurchased = delegate { };
        ActionProductConsumed = delegate { };
    }

    public void AddProduct(string SKU)
    {
        if (!mSKUs.Contains(SKU))
            mSKUs.Add(SKU);
    }

    public void Connect(string base64EncodedPublicKey)
    {
        StandInRunner.Later(0, () => ActionBillingSetupFinished(new BillingResult(true)));
    }

    // Lists the added products; the store's prices are unknown here, so the price text is "-".
    public void RetrieveProducDetails()
    {
        mInventory.Products.Clear();
        foreach (var sku in mSKUs)
            mInventory.Products.Add(new GoogleProductTemplate() { SKU = sku, LocalizedPrice = "-", PriceCurrencyCode = "", Price = 0 });
        StandInRunner.Later(0, () => ActionRetrieveProducsFinished(new BillingResult(true)));
    }

    // Ends unpaid (cancelled) unless a test asked for a paid one; a paid one is not kept, so restore finds nothing.
    public void Purchase(string SKU, string DeveloperPayload)
    {
        BillingResult result = new BillingResult(false);
        if (mNextPurchasePaid)
        {
            mNextPurchasePaid = false;
            var purchase = new GooglePurchaseTemplate() { SKU = SKU, DeveloperPayload = DeveloperPayload, OrderId = "", Token = "test-token-" + (++mPurchaseCount) };
            result = new BillingResult(true, purchase);
        }
        StandInRunner.Later(0, () => ActionProductPurchased(result));
    }

    public void Consume(string SKU)
    {
        StandInRunner.Later(0, () => ActionProductConsumed(new BillingResult(false)));
    }
}

public class AndroidInventory
{
    List<GoogleProductTemplate> mProducts = new List<GoogleProductTemplate>();
    List<GooglePurchaseTemplate> mPurchases = new List<GooglePurchaseTemplate>();

    public List<GoogleProductTemplate> Products { get { return mProducts; } }
    public List<GooglePurchaseTemplate> Purchases { get { return mPurchases; } }

    public bool IsProductPurchased(string SKU)
    {
        return mPurchases.Exists(x => x.SKU == SKU);
    }
}

public class BillingResult
{
    bool mSuccess;
    GooglePurchaseTemplate mPurchase;

    public BillingResult(bool success, GooglePurchaseTemplate purchase = null)
    {
        mSuccess = success;
        mPurchase = purchase;
    }

    public bool IsSuccess { get { return mSuccess; } }
    public GooglePurchaseTemplate Purchase { get { return mPurchase; } }
}

public class GoogleProductTemplate
{
    public string SKU;
    public string LocalizedPrice;
    public string PriceCurrencyCode;
    public float Price;
}

public class GooglePurchaseTemplate
{
    public string SKU;
    public string OrderId;
    public string Token;
    public string DeveloperPayload;
}
