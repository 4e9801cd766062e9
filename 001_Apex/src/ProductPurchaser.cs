/*
 * Runs in-app purchases. Once the product catalog has entries, it loads store data for cash
 * products, starts purchases through IAPInterface and applies successful ones to the account. A
 * purchase creates a ProductPurchaseRouter and hands it to the store with success, failure and
 * cancel callbacks, then polls each frame until one of them resolves it. When validation is
 * enabled, success first goes through server receipt verification. Successful purchases and
 * restored non-consumables end in RewardProductOnClient, which saves the account to the server at
 * once. One instance is kept across scenes and reached through the static methods.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Collections;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class ProductPurchaser : BaseScript
{
    /// <summary>
    /// Set by the first Awake; without it the static Purchase throws and GetProductInfo returns
    /// null.
    /// </summary>
    private static ProductPurchaser s_instance;
    /// <summary>
    /// The store listing from the last successful request; null until OnProductData runs.
    /// </summary>
    private static List<IAPInfo> ProductInfo;

    public bool ValidatePurchasesWithRenrevel = false;
    public int RenrevelAppId;

    /// <summary>
    /// Because many actions have client side delay (like spawners), we need to apply effects to account when apply purchases
    /// This function help to receive successful purchasing q uest, apply correctivene effects on client and sending a server request for multiple purchasing in future
    /// </summary>
    /// <param name="product"></param>
    public static void RewardProductOnClient(Product product)
    {
        // A null product or a quantity of zero or less returns without saving.
        if (product == null)
        {
            return;
        }

        int reward = product.Quantity;

        if (reward <= 0)
        {
            return;
        }

        if (product.ProductId == ProductId.PARKING_LOT)
        {
        }

        // Any product with a positive quantity triggers an immediate server save, which also
        // resets the local save timer.
        AccountManager.SaveAccountServerImmediate();
    }

    public static IAPInfo GetProductInfo(string productId)
    {
        if (ProductInfo == null || s_instance == null)
        {
            return null;
        }

        // Builds the store id the same way RetrieveProductData does, then scans the listing in
        // order and returns the first match or null.
        string storeId = s_instance.RenrevelAppId + "." + productId;
        foreach (IAPInfo info in ProductInfo)
        {
            if (info.StoreId == storeId)
            {
                return info;
            }
        }

        return null;
    }

    /// <summary>
    /// Call this when the user agrees to buy a item. The async routine will resolve when the purchasing flow is completed,
    /// either by a result indicating they paid, were told to pay by renrevel, or an error condition.
    /// </summary>
    /// <param name="product">The product the user wants to purchase.</param>
    /// <returns></returns>
    public static AsyncRoutine<ProductPurchase> Purchase(Product product)
    {
        return Purchase(product.Id, product.Consumable);
    }

    public static AsyncRoutine<ProductPurchase> Purchase(ProductId productId, bool consumable)
    {
        // The enum is resolved through the catalog to the product's own string Id.
        return Purchase((Product.GetProduct(productId)).Id, consumable);
    }

    public static AsyncRoutine<ProductPurchase> Purchase(string productId, bool consumable)
    {
        // An empty id and a missing instance both throw instead of returning a routine.
        if (string.IsNullOrEmpty(productId))
        {
            throw new Exception("Attempting to purchase a product without a product specified!");
        }

        if (s_instance != null)
        {
            return s_instance.BuyProduct(productId, consumable);
        }

        throw new Exception("Attempted to purchase a product and ProductPurchaser was not ready");
    }

    public void Awake()
    {
        if (s_instance == null)
        {
            // The first instance survives scene loads; a later copy removes only this component
            // and leaves its GameObject in place.
            s_instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(this);
        }
    }

    public IEnumerator Start()
    {
        // Let's wait for the product catalog to gobble up our products.
        yield return WaitUntil(() => ClientSDK.Renrevel.DataCache.Find<Product>().Count > 0);

        StartCoroutine(RetrieveProductData(0f));
    }

    private IEnumerator RetrieveProductData(float delaySeconds)
    {
        // A zero delay starts at once; retries after a failure pass 30 seconds.
        if (delaySeconds > 0) { yield return new WaitForSeconds(delaySeconds); }

        List<Product> products = ClientSDK.Renrevel.DataCache.Find<Product>().ToList();

        List<string> tmp = new List<string>();
        foreach (Product p in products)
        {
            // Only cash-purchase products go to the store, each as app id, a dot and product id.
            if (p.CashPurchase)
            {
                tmp.Add(RenrevelAppId + "." + p.Id);
            }
        }
        string[] productIds = tmp.ToArray();
        Debug.Log("Looking up product info for " + productIds.Length + " products");

        // With no cash products nothing is requested and ProductInfo stays null.
        if (productIds.Length > 0)
        {
            IAPInterface.RequestProductData(productIds, OnProductData, OnProductDataFailed);
        }
    }

    private void OnProductData(List<IAPInfo> info)
    {
        Debug.Log("Got product data");
        ProductInfo = info;

        // Removing the handler before adding it keeps one subscription even when product data
        // arrives more than once.
        IAPInterface.PurchaseRestored -= OnPurchaseRestored;
        IAPInterface.PurchaseRestored += OnPurchaseRestored;
    }

    private void OnProductDataFailed(string error)
    {
        Debug.Log("NO product data");
        ClientSDK.Utils.Logger.Log("Couldn't retrieve product listing from store: " + error);

        // Each failure schedules another attempt 30 seconds later, with no limit on attempts.
        StartCoroutine(RetrieveProductData(30f));
    }

    private void OnPurchaseRestored(string productId)
    {
        Product effect = Product.GetProduct(productId);

        if (effect != null)
        {
            // Restores grant only non-consumables; restored consumables are skipped.
            if (!effect.Consumable)
            {
                RewardProductOnClient(effect);
            }
        }
    }

    public void RestorePurchases()
    {
        IAPInterface.RestorePurchases();
    } 

    public AsyncRoutine<ProductPurchase> BuyProduct(string productId, bool consumable)
    {
        var router = new ProductPurchaseRouter(productId, consumable, RenrevelAppId);
        return new AsyncRoutine<ProductPurchase>(WaitForPurchaseCompletion(router));
    }

    private IEnumerator WaitForPurchaseCompletion(ProductPurchaseRouter router)
    {
        IAPInterface.PurchaseProduct(router, OnIAPSuccess, OnIAPFail, OnIAPCancelled);

        // Polls once per frame until a store callback, or RedeemProduct, calls ResolvePurchase on
        // this router.
        while (router.Purchase == null)
        {
            yield return null;
        }

        // Only SUCCESSFUL results add a PurchaseLog entry and grant the reward; the routine then
        // yields the ProductPurchase whatever the result.
        if (router.Purchase.Result == PurchaseResult.SUCCESSFUL)
        {
            Product product = Product.GetProduct(router.ProductId);
            Account.Instance.PrivateData.PurchaseLog.AddPurchase(AppController.AppStore, product.ProductId);
            RewardProductOnClient(product);
        }

        yield return router.Purchase;
    }

    private void OnIAPSuccess(ProductPurchaseRouter router, string receiptString)
    {
        if (router == null || router.ProductId == null)
        {
            ClientSDK.Utils.Logger.LogError("Redemption failed. Purchase router or its product was null on IAP success!");
            if (router != null)
            {
                router.ResolvePurchase(PurchaseResult.INVALID, receiptString, HttpStatusCode.Gone);
            }
            return;
        }

        if (ValidatePurchasesWithRenrevel)
        {
            // With validation on, the router is resolved after RedeemProduct hears from the
            // server; otherwise the store's success is accepted at once.
            StartCoroutine(RedeemProduct(AppController.AppStore.ToString(), receiptString, router));
        }
        else
        {
            router.ResolvePurchase(PurchaseResult.SUCCESSFUL, receiptString, HttpStatusCode.OK);
        }
    }

    private void OnIAPFail(ProductPurchaseRouter router, string error)
    {
        router.ResolvePurchase(PurchaseResult.FAILED, null, HttpStatusCode.Unused);
    }

    private void OnIAPCancelled(ProductPurchaseRouter router, string error)
    {
        // Failure and cancel carry no receipt, and they resolve with different status codes.
        router.ResolvePurchase(PurchaseResult.CANCELLED, null, HttpStatusCode.Gone);
    }

    private IEnumerator RedeemProduct(string store, string receiptString, ProductPurchaseRouter router)
    {
        var request = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.VerifyPurchaseRequest()
        {
            Store = store,
            StoreReceipt = receiptString
        };

        var call = AppController.AppClient.VerifyPurchase(request, Account.Instance.Id, Account.Instance.AuthToken);
        yield return WaitFor(call);

        if (call.HasResponse)
        {
            router.ResolvePurchase(PurchaseResult.SUCCESSFUL, receiptString, HttpStatusCode.OK);
        }
        else
        {
            // Only 400, 401 and 409 from the server mark a receipt invalid.
            HttpStatusCode[] reject = new HttpStatusCode[] { HttpStatusCode.BadRequest, HttpStatusCode.Unauthorized, HttpStatusCode.Conflict };

            if (call.HasError && Array.IndexOf(reject, call.Error.StatusCode) > -1)
            {
                router.ResolvePurchase(PurchaseResult.INVALID, receiptString, call.Error.StatusCode);
            }
            else
            {
                // We couldn't validate this through the server, but to err on the side of caution, we'll assume it's a good purchase. (will check again later)
                HttpStatusCode result = HttpStatusCode.Unused;
                // Any other error, or no response at all, still resolves as SUCCESSFUL; the status
                // is the error's code, or Unused when there was no error.
                if (call.HasError)
                    result = call.Error.StatusCode;

                router.ResolvePurchase(PurchaseResult.SUCCESSFUL, receiptString, result);
            }
        }
    }
}
