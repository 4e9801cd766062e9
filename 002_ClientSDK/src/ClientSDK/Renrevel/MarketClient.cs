using System;
using System.Collections.Generic;
using JsonFx.Json;
using ClientSDK.Utils;

namespace ClientSDK.Renrevel
{
	/// <summary>
	/// Client for the Market Place service.
	/// </summary>
	public class MarketClient<TServerMessage, TAccount, TMarketOffer> : BaseClient<TServerMessage, TAccount>
		where TServerMessage : class
		where TAccount : class
		where TMarketOffer : IMarketOffer
	{
		public MarketClient(WWWConnection<TServerMessage, TAccount> connection)
			: base(connection)
		{
		}

		/// <summary>
		/// Request object for creating a new offer.
		/// </summary>
		public class CreateOfferRequest
		{
			/// <summary>
			/// The offer to be placed on the market.
			/// </summary>
			public TMarketOffer Offer;
		}

		/// <summary>
		/// A response for getting a list of offers.
		/// </summary>
		public class OfferListResponse
		{
			/// <summary>
			/// The metadata in regards to the list of offers in this response.
			/// </summary>
			public OfferListMetadata Metadata;
			
			/// <summary>
			/// A list of offers.
			/// </summary>
			public TMarketOffer[] Offers;
		}

		/// <summary>
		/// A response for getting a single offer.
		/// </summary>
		public class GetOfferResponse
		{
			/// <summary>
			/// Information about an offer.
			/// </summary>
			public TMarketOffer Offer;
		}

		/// <summary>
		/// A response for creating an offer.
		/// </summary>
		public class CreateOfferResponse
		{
			/// <summary>
			/// Informaiton about the created offer.
			/// </summary>
			public TMarketOffer Offer;
		}

		/// <summary>
		/// The response for going a cancel offer request.
		/// </summary>
		public class CancelOfferResponse
		{
			/// <summary>
			/// Informaiton about the cancelled offer.
			/// </summary>
			public TMarketOffer Offer;
		}

		/// <summary>
		/// A response for the get weekly sales request.
		/// </summary>
		public class GetWeeklySalesResponse
		{
			/// <summary>
			/// The list of weekly sales per day.
			/// </summary>
			public MarketDaySales[] Sales;
		}

		/// <summary>
		/// Offer Statuses
		/// </summary>
		public enum OfferStatus
		{
			/// <summary>
			/// Lower-case member names, so ToString() gives exactly "open", "canceled" or "closed",
			/// with a single l in canceled.
			/// </summary>
			open,
			canceled,
			closed
		}

		/// <summary>
		/// Sorting offer types
		/// </summary>
		public enum OfferSortType
		{
			/// <summary>
			/// ToString() gives "asc" or "des". GetOffers takes sortDir as a plain string, so these
			/// values are not applied unless the caller converts them.
			/// </summary>
			asc,
			des
		}

		// Get offers for a specific item
		public IAsyncAPICall<TAccount, OfferListResponse> GetOffers(
			OffersFilter filter,
			string sortField,
			string sortDir,
			int limit,
			int offset,
			bool metadataOnly,
			string sessionId,
			Action<OfferListResponse> callback,
			Action<APIError> errorCallback)
		{
			// Make the url
			string endpoint = string.Format("marketplace/offers");

			// Create the params
			Dictionary<string, string> searchParams = new Dictionary<string, string>();

			// filter itself must not be null. Each field is sent only when non-null, so an empty
			// string is still sent as an empty parameter.
			if (filter.OfferType != null)
			{
				searchParams.Add("offer_type", filter.OfferType);
			}

			if (filter.OrderType != null)
			{
				searchParams.Add("order_type", filter.OrderType);
			}

			if (filter.Status != null)
			{
				searchParams.Add("status", filter.Status);
			}

			if (filter.ItemId != null)
			{
				searchParams.Add("item_id", filter.ItemId);
			}

			if (filter.GroupId != null)
			{
				searchParams.Add("group_id", filter.GroupId);
			}

			if (filter.OwnerId != null)
			{
				searchParams.Add("owner_id", filter.OwnerId);
			}

			if (filter.Query != null)
            {
                searchParams.Add("query", filter.Query);
            }

			if (sortField != null)
			{
				searchParams.Add("sort_field", sortField);
			}

			if (sortDir != null)
			{
				searchParams.Add("sort_dir", sortDir);
			}
				
			// A zero or negative limit leaves the parameter out of the request.
			if (limit > 0)
			{
				searchParams.Add("limit", limit.ToString());
			}

			// Only a zero offset is left out, so unlike limit, a negative offset is still sent.
			if (offset != 0)
			{
				searchParams.Add("offset", offset.ToString());
			}

			if (metadataOnly)
			{
				// bool.ToString() gives "True", which is lower-cased to "true". The flag is added
				// only when set, so "false" is never sent.
				searchParams.Add("metadata_only", metadataOnly.ToString().ToLower());
			}

			// Make the request
			return Connection.GetObject<OfferListResponse>(
				endpoint,
				searchParams,
				sessionId,
				callback,
				errorCallback,
				OnGetOffersComplete);
		}

		// Get an offer by id
		public IAsyncAPICall<TAccount, GetOfferResponse> GetOffer(
			string offerId,
			string sessionId,
			Action<GetOfferResponse> callback,
			Action<APIError> errorCallback)
		{
			// Make the url
			string endpoint = string.Format("marketplace/offers/{0}", offerId);

			// Make the request
			return Connection.GetObject<GetOfferResponse>(
				endpoint,
				sessionId,
				callback,
				errorCallback,
				OnGetOfferComplete);
		}

		// Create an offer in the market
		public IAsyncAPICall<TAccount, CreateOfferResponse> CreateOffer(
			CreateOfferRequest request,
			string sessionId,
			Action<CreateOfferResponse> callback,
			Action<APIError> errorCallback)
		{
			// Create the endpoint
			string endpoint = string.Format("marketplace/offers");

			// Uses the same path as GetOffers, but as a POST with the request object as the body.
			return Connection.UploadObject<CreateOfferResponse>(
				endpoint,
				"POST",
				sessionId,
				request,
				callback,
				errorCallback,
				OnCreateOfferComplete);
		}

		// Cancel an offer
		public IAsyncAPICall<TAccount, CancelOfferResponse> CancelOffer(
			string offerId,
			string sessionId,
			Action<CancelOfferResponse> callback,
			Action<APIError> errorCallback)
		{
			// Create the endpoint
			string endpoint = string.Format("marketplace/offers/{0}", offerId);

			// Cancelling is a DELETE on the offer's own path. The response still carries the
			// offer.
			return Connection.DeleteObject<CancelOfferResponse>(
				endpoint,
				sessionId,
				callback,
				errorCallback,
				OnCancelOfferComplete);
		}

		// Gets a list of weekly sales.
		public IAsyncAPICall<TAccount, GetWeeklySalesResponse> GetWeeklySales(
			string sessionId,
			Action<GetWeeklySalesResponse> callback,
			Action<APIError> errorCallback)
		{
			// Make the endpoint
			string endpoint = "marketplace/stats/weekly_sales";

			// Make the request
			return Connection.GetObject<GetWeeklySalesResponse>(
				endpoint, 
				sessionId, 
				callback, 
				errorCallback, 
				OnGetWeeklySalesCompleted);
		}

		// Functions that sub classes can override to implement
		// custom logic.
		virtual protected void OnCreateOfferComplete(CreateOfferResponse response, Dictionary<string, int> versions) { }
		/// <summary>
		/// Each hook runs with the parsed response and the versions dictionary for its own request.
		/// The base versions do nothing.
		/// </summary>
		virtual protected void OnGetOffersComplete(OfferListResponse response, Dictionary<string, int> versions) { }
		virtual protected void OnGetOfferComplete(GetOfferResponse response, Dictionary<string, int> versions) { }
		virtual protected void OnCancelOfferComplete(CancelOfferResponse response, Dictionary<string, int> versions) { }
		virtual protected void OnGetWeeklySalesCompleted(GetWeeklySalesResponse response, Dictionary<string, int> versions) { }
	}
}
