using UnityEngine;
using System.Net;

public class ProductPurchase//public product package class
{

	public PurchaseResult Result;//purchase result enum

	public string ProductId;//product id string
	
	public string Receipt;
	
	/// <summary>
	/// Defaults to 0, which is not a named HttpStatusCode value.
	/// </summary>
	public HttpStatusCode StatusCode;

    
   
    
    public ProductPurchase()
    {
		
    }

	
}
