/// <summary>
/// What the app store tells of one product it sells.
/// </summary>
public class IAPInfo
{
    /// <summary>
    /// The product's id in the store: "&lt;RenrevelAppId&gt;.&lt;product id&gt;".
    /// </summary>
    public string StoreId;
}
