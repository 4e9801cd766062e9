using System;
using System.Collections.Generic;

using Prime31;

/// <summary>
/// The game's way to the device's app store, over its billing plug-in: product data, purchases and
/// restores. Products are known to the store as "&lt;RenrevelAppId&gt;.&lt;product id&gt;".
/// </summary>
public static class IAPInterface
{
    public enum AppStore
    {
        NONE
    }

    /// <summary>
    /// Raised with the product id of each purchase the store gives back on RestorePurchases.
    /// </summary>
    public static event Action<string> PurchaseRestored = (productId) => {};

    public static void RequestProductData(string[] storeIds, Action<List<IAPInfo>> success, Action<string> fail)
    {
        GoogleIAB.queryInventory(storeIds, (owned, skus) =>
        {
            success(skus.ConvertAll(sku => new IAPInfo { StoreId = sku }));
        }, fail);
    }

    public static void RestorePurchases()
    {
        GoogleIAB.queryInventory(new string[0], (owned, skus) =>
        {
            foreach (string storeId in owned)
            {
                PurchaseRestored(storeId.Substring(storeId.IndexOf('.') + 1));
            }
        }, error => ClientSDK.Utils.Logger.Log("Couldn't restore purchases: " + error));
    }

    /// <summary>
    /// Buys the router's product; the store's answer goes to success with the receipt, or to fail
    /// with the reason (cancelled would take a user backing out of the store's dialog, which the
    /// billing plug-in here does not show).
    /// </summary>
    public static void PurchaseProduct(ProductPurchaseRouter router, Action<ProductPurchaseRouter, string> success, Action<ProductPurchaseRouter, string> fail, Action<ProductPurchaseRouter, string> cancelled)
    {
        GoogleIAB.purchaseProduct(router.AppStoreProductId, receipt => success(router, receipt), error => fail(router, error));
    }
}
