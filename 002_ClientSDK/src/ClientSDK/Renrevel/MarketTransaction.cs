using System;
using System.Collections.Generic;
using JsonFx.Json;

namespace ClientSDK.Renrevel
{
	/// <summary>
	/// The market transaction data class.
	/// </summary>
	public class MarketTransaction : IdReferenceable, DataObject
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public MarketTransaction()
		{
		}
	
		/// <summary>
		/// ID of the market transaction.
		/// </summary>
		[JsonName("_id", JsonNameAttribute.ReadWriteMode.ReadWrite)]
		public string Id { get; private set; } 
		
		/// <summary>
		/// The type of the transaction.
		/// </summary>
		public string TxnType { get; private set; }
	
		/// <summary>
		/// The user executing the transaction (aka the seller).
		/// </summary>
		public string FromOwnerId { get; private set; }
		
		/// <summary>
		/// The receiver of the transaction (aka the buyer).
		/// </summary>
		public string ToOwnerId { get; private set; }
		
		/// <summary>
		/// Amount of item transferred.
		/// </summary>
		public int ExecutedAmount { get; private set; }
		
		/// <summary>
		/// direct fee of to the users when transaction executed.
		/// </summary>
		public int TransactionFee { get; private set; }
		
		/// <summary>
		/// The total sellers revenue.
		/// </summary>
		public int SellerProceeds { get; private set; }
		
		/// <summary>
		/// Timestamp of when the transaction occurred.
		/// </summary>
		public DateTime ExecutedAt { get; private set; }
		
		/// <summary>
		/// Additional transaction data.
		/// </summary>
		public Dictionary<string, object> Data { get; private set; }
		
		/// <summary>
		/// The bid market item that initiated this transaction.
		/// </summary>
		public string BidId { get; private set; }
		
		/// <summary>
		/// The ask market item that initiated this transaction.
		/// </summary>
		public string AskId { get; private set; }
	}
}
