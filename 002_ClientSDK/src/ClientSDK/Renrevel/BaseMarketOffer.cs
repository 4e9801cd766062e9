using System;
using System.Collections.Generic;
using JsonFx.Json;
using ClientSDK.Utils;

namespace ClientSDK.Renrevel
{
	/// <summary>
	/// The base market offer data class.
	/// </summary>
	public class BaseMarketOffer : IdReferenceable, DataObject, IMarketOffer
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public BaseMarketOffer()
		{
		}
	
		/// <summary>
		/// ID of the market offer.
		/// </summary>
		[JsonName("_id", JsonNameAttribute.ReadWriteMode.ReadWrite)]
		public string Id { get; private set; }
		
		/// <summary>
		/// ID of the offer owner.
		/// </summary>
		public string OwnerId { get; private set; }
		
		/// <summary>
		/// ID of the market item associated with the offer
		/// </summary>
		public string ItemId { get; set; }
		
		/// <summary>
		/// ID of the item group the offered item belongs to (e.g. if the offered item is a gem, item group could be gems).
		/// </summary>
		public string GroupId { get; set; }
		
		/// <summary>
		/// Offer properties (properties of the offered item).
		/// </summary>
		public Dictionary<string, object> Props { get; set; }
		
		/// <summary>
		/// Additional offer data.  Client application can use this field string to embed additional data structure.
		/// </summary>
		public string Data { get; set; }
		
		/// <summary>
		/// Sell, Auction, Buy, Trade.
		/// </summary>
		public string OfferType { get; set; }
		
		/// <summary>
		/// Order type [Limit/market].
		/// </summary>
		public string OrderType { get; set; }
		
		/// <summary>
		/// Offer status [open/canceled/closed].
		/// </summary>
		public string Status { get; private set; }
		
		/// <summary>
		/// Amount of the item offered.
		/// </summary>
		public int Amount { get; set; }
		
		/// <summary>
		/// Timestamp of offer creation.
		/// </summary>
		public DateTime CreatedAt { get; private set; }
		
		/// <summary>
		/// Timestamp of the offer last updated.
		/// </summary>
		public DateTime UpdatedAt { get; private set; }
		
		/// <summary>
		/// Timestamp of the the offer last closed.
		/// </summary>
		public DateTime ClosedAt { get; private set; }
		
		/// <summary>
		/// The transaction of the offer; null until the offer is in a closed state.
		/// </summary>
		public MarketTransaction Transaction { get; private set; }
	}
}
