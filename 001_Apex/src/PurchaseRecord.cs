using ClientSDK.Renrevel;
using ClientSDK.Utils;
using JsonFx.Json;

public class PurchaseRecord
{
    #region Properties

    /// <summary>
    /// Date in UTC that the product was bought.
    /// </summary>
    public UnixTimestamp PurchaseDate { get; private set; }

    /// <summary>
    /// Which app store the purchase was made in.
    /// </summary>
    public IAPInterface.AppStore AppStore { get; private set; }

    /// <summary>
    /// Product that was bought.
    /// </summary>
    public ProductId Product { get; private set; }

    /// <summary>
    /// Price paid for product.
    /// </summary>
    public float Price { get; private set; }

    #endregion

    #region Public methods

    /// <summary>
    /// Parameterless constructor leaves every property at its default, so a record built this way
    /// has no purchase date until one is assigned.
    /// </summary>
    public PurchaseRecord()
    {
    }

    public PurchaseRecord(IAPInterface.AppStore appStore, ProductId product, float price)
    {
        // The timestamp is taken at construction, so the record carries the time it was created
        // rather than any time reported by the store.
        PurchaseDate = new UnixTimestamp(UnixTimestamp.Now);
        AppStore = appStore;
        Product = product;
        Price = price;
    }

    #endregion
}
