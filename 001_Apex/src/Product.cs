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
