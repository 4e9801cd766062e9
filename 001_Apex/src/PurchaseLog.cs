/*
 * Records each purchase with its price looked up from the product catalog and keeps a running
 * total that drives the purchase tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class PurchaseLog
{
    public List<PurchaseRecord> Purchases { get; private set; }
    public float PurchaseTotal { get; private set; }

    public bool HasPurchased { get { return Purchases.Count > 0; } }
    
    /// <summary>
    /// Rounds the total divided by 10 up. Example: a total of 25 gives 2.5, so tier 3; a total of
    /// 10 gives tier 1; no purchases give tier 0.
    /// </summary>
    public int PurchaseTier { get { return Mathf.CeilToInt(PurchaseTotal / 10f); } }

    public PurchaseLog()
    {
        Purchases = new List<PurchaseRecord>();
    }

    public void AddPurchase(IAPInterface.AppStore appStore, ProductId productId)
    {
        // The price is taken from the catalog at purchase time and added to the total, so the
        // total is the sum of the recorded prices.
        Product product = Product.GetProduct(productId);
        float price = product.Price;

        Purchases.Add(new PurchaseRecord(appStore, productId, price));
        PurchaseTotal += price;
    }

    public bool HasPurchasedProduct(ProductId productId)
    {
        return HasPurchased && Purchases.Where(x => x.Product == productId).Count() > 0;
    }

    /// <summary>
    /// Resolves the string id through the catalog; an unknown id returns false instead of failing.
    /// </summary>
    public bool HasPurchasedProduct(string productId)
    {
        Product product = Product.GetProduct(productId);
        if(product != null)
        {
            return HasPurchasedProduct(product.ProductId);
        }

        return false;
    }
}
