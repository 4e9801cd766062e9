namespace ClientSDK.Renrevel
{
	/// <summary>
	/// The offer list metadata data class.
	/// </summary>
	public class OfferListMetadata
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public OfferListMetadata()
		{
		}
		
		/// <summary>
		/// A limit of returned data/offers.
		/// </summary>
		public int Limit;
		
		/// <summary>
		/// Number of records.
		/// </summary>
		public int NumRecords;
		
		/// <summary>
		/// Total records available relative to the sell/ask search filter.
		/// </summary>
		public int TotalRecords;
		
		/// <summary>
		/// 0-based index of records.
		/// </summary>
		public int Offset;
	}
}
