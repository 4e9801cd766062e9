/*
 * Carries one purchase through the store flow. It holds the result in Purchase, which stays null
 * until ResolvePurchase sets it.
 */
using UnityEngine;
using System.Net;

public class ProductPurchaseRouter
{
    public ProductPurchaseRouter(string productId, bool consumable, int renrevelAppId)
    {
        this.ProductId = productId;
        this.Consumable = consumable;
        // App id 42 and product gems give 42.gems, the same form GetProductInfo builds to match
        // store listings.
        this.AppStoreProductId = renrevelAppId + "." + this.ProductId;
    }

    public string ProductId { get; private set; }
    public bool Consumable { get; private set; }
    public string AppStoreProductId {get; private set; }
    public ProductPurchase Purchase { get; private set; }

    public void ResolvePurchase(PurchaseResult result, string receipt, HttpStatusCode statusCode)
    {
        this.Purchase = new ProductPurchase
        {
            Result = result,
            ProductId = this.ProductId,
            Receipt = receipt,
            StatusCode = statusCode
        };
    }
}
