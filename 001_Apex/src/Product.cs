using ClientSDK.Renrevel;

public enum ProductId
{
	/// <summary>
	/// The explicit 1000 fixes this id, and a later unvalued member would get 1001.
	/// </summary>
	NONE, PARKING_LOT = 1000
}

public enum PurchaseResult
{
	FAILED, INVALID, CANCELLED, SUCCESSFUL
}

/// <summary>
/// Something the player can buy, from Data/products.
/// </summary>
public class Product : DataObject, IdReferenceable
{
	/// <summary>
	/// The product of this id, or null.
	/// </summary>
	public static Product GetProduct(ProductId productId)
	{
		return DataCache.Find<Product>().ToList().Find(x => x.ProductId == productId);
	}

	/// <summary>
	/// The product with this Id, or null.
	/// </summary>
	public static Product GetProduct(string id)
	{
		return DataCache.Find<Product>(id);
	}

	public string Id { get; set; }
	public ProductId ProductId { get; set; }
	public bool Consumable { get; set; }
	public int Quantity { get; set; }
	public float Price { get; set; }
	/// <summary>
	/// Sold for money through the app store.
	/// </summary>
	public bool CashPurchase { get; set; }
}
