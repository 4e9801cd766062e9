using System;
using System.Collections.Generic;
using JsonFx.Json;
using ClientSDK.Utils;

namespace ClientSDK.Renrevel
{
	/// <summary>
	/// Client for the Shared Blob service.
	/// </summary>
	public class SharedBlobClient<TServerMessage,TAccount,TBlob, TBlobMemberData> : BaseClient<TServerMessage, TAccount>
		where TServerMessage : class
		where TAccount : class
		where TBlob : SharedBlob
		where TBlobMemberData : class
	{
		/// <summary>
		/// Every call in this client passes null as the completion hook, so there is no per-request
		/// hook to override. Paths are built by plain string concatenation of the given ids.
		/// </summary>
		public SharedBlobClient(WWWConnection<TServerMessage, TAccount> connection) : base(connection)
		{ }

		/// <summary>
		/// Response for getting multiple shared blobs.
		/// </summary>
		public class GetBlobsResponse
		{
			/// <summary>
			/// Shared blobs.
			/// </summary>
			public TBlob[] SharedBlobs { get; protected set; }
			
			/// <summary>
			/// Numeric metdata for shared blobs.
			/// </summary>
			public BlobMetadata Metadata { get; protected set; }
		}

		/// <summary>
		/// Response for getting a shared blob.
		/// </summary>
		public class GetBlobResponse
		{
			/// <summary>
			/// Shared blob.
			/// </summary>
			public TBlob SharedBlob { get; protected set; }
		}

		/// <summary>
		/// Request object for creating a new unencrypted shared blob.
		/// </summary>
		public class CreateBlobRequest
		{
			
			/// <summary>
			/// Default constructor.
			/// </summary>
			public CreateBlobRequest(){}

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="blob">Shared blob.</param>
			/// <param name="creatorProps">Creator properties.</param>
			public CreateBlobRequest(TBlob blob, TBlobMemberData creatorProps)
			{
				// The setters are protected, so outside callers can only fill a create request
				// through this constructor. The default constructor leaves both values null.
				this.SharedBlob = blob;
				this.CreatorProps = creatorProps;
			}
			
			/// <summary>
			/// Shared blob.
			/// </summary>
			public TBlob SharedBlob { get; protected set; }
			
			/// <summary>
			/// Creator properties.
			/// </summary>
			public TBlobMemberData CreatorProps { get; protected set; }
		}

		/// <summary>
		/// Request object for updating an unencrypted shared blob.
		/// </summary>
		public class UpdateBlobRequest
		{
			/// <summary>
			/// Default constructor.
			/// </summary>
			public UpdateBlobRequest(){}

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="sharedBlob">Shared blob.</param>
			public UpdateBlobRequest(TBlob sharedBlob)
			{
				// UpdateBlob builds its path from SharedBlob.Id, so the blob must be set and must
				// carry its Id before the request is sent.
				this.SharedBlob = sharedBlob;
			}

			/// <summary>
			/// Shared blob.
			/// </summary>
			public TBlob SharedBlob;
		}

		/// <summary>
		/// Request object for updating shared blob members.
		/// </summary>
		public class UpdateBlobMembershipRequest
		{
			/// <summary>
			/// Add member entries.
			/// </summary>
			[JsonName("add", JsonNameAttribute.ReadWriteMode.ReadWrite)]
			protected List<AddMemberEntry> _additionEntries = new List<AddMemberEntry>();
			
			/// <summary>
			/// Update member entries.
			/// </summary>
			[JsonName("update", JsonNameAttribute.ReadWriteMode.ReadWrite)]
			protected List<ModifyMemberEntry> _modificationEntries = new List<ModifyMemberEntry>();
			
			/// <summary>
			/// Remove member entries.
			/// </summary>
			[JsonName("remove", JsonNameAttribute.ReadWriteMode.ReadWrite)]
			protected List<RemoveMemberEntry> _removalEntries = new List<RemoveMemberEntry>();

			/// <summary>
			/// Default constructor.
			/// </summary>
			public UpdateBlobMembershipRequest()
			{}

			/// <summary>
			/// Adds an add member entry.
			/// </summary>
			/// <param name="accountId">Account identifier.</param>
			/// <param name="role">Role.</param>
			/// <param name="props">Properties.</param>
			public void AddMember(string accountId, BlobMember.Roles role, TBlobMemberData props)
			{
				// Entries only accumulate and nothing removes duplicates. Adding the same account
				// twice sends two add entries under "add".
				_additionEntries.Add(new AddMemberEntry(accountId, role, props));
			}

			/// <summary>
			/// Adds an update member entry.
			/// </summary>
			/// <param name="accountId">Account identifier.</param>
			/// <param name="role">Role.</param> 
			/// <param name="status">Status.</param>
			/// <param name="props">Properties.</param>
			public void ModifyMember(string accountId, BlobMember.Roles role, BlobMember.Statuses status, TBlobMemberData props)
			{
				// ModifyMemberEntry extends AddMemberEntry, so an "update" entry carries the role
				// and props as well as the status.
				_modificationEntries.Add(new ModifyMemberEntry(accountId, role, status, props));
			}

			/// <summary>
			/// Adds a remove member entry.
			/// </summary>
			/// <param name="accountId">Account identifier.</param>
			public void RemoveMember(string accountId)
			{
				// A "remove" entry carries only the account id.
				_removalEntries.Add(new RemoveMemberEntry(accountId));
			}

			/// <summary>
			/// Base member entry.
			/// </summary>
			protected class MemberEntry
			{
				/// <summary>
				/// Constructor.
				/// </summary>
				/// <param name="accountId">Account identifier.</param>
				public MemberEntry(string accountId)
				{
					// The setter is protected, so an entry's account id cannot be changed from
					// outside once the entry is built.
					AccountId = accountId;
				}

				/// <summary>
				/// Account identifier.
				/// </summary>
				public string AccountId { get; protected set; }
			}
			
			/// <summary>
			/// Remove member entry.
			/// </summary>
			protected class RemoveMemberEntry : MemberEntry
			{
				/// <summary>
				/// Constructor.
				/// </summary>
				/// <param name="accountId">Account identifier.</param>
				public RemoveMemberEntry(string accountId) : base(accountId)
				{ }
			}

			/// <summary>
			/// Add member entry.
			/// </summary>
			protected class AddMemberEntry : MemberEntry
			{
				/// <summary>
				/// Constructor.
				/// </summary>
				/// <param name="accountId">Account identifier.</param>
				/// <param name="role">Role.</param>
				/// <param name="props">Properties.</param>
				public AddMemberEntry(string accountId, BlobMember.Roles role, TBlobMemberData props) : base(accountId)
				{
					// Props may be null, and it is stored as given.
					Role = role;
					Props = props;
				}

				/// <summary>
				/// Role.
				/// </summary> 
				public BlobMember.Roles Role { get; protected set; }

				/// <summary>
				/// Properties.
				/// </summary>
				public TBlobMemberData Props { get; protected set; }
			}

			/// <summary>
			/// Update member entry.
			/// </summary>
			protected class ModifyMemberEntry : AddMemberEntry
			{
				/// <summary>
				/// Constructor.
				/// </summary>
				/// <param name="accountId">Account identifier.</param>
				/// <param name="role">Role.</param>
				/// <param name="status">Status.</param>
				/// <param name="props">Properties.</param>
				public ModifyMemberEntry(string accountId, BlobMember.Roles role, BlobMember.Statuses status, TBlobMemberData props)
					: base(accountId, role, props)
				{
					// Role and props are already set by the base constructor. Only the status is
					// added here.
					Status = status;
				}

				/// <summary>
				/// Status.
				/// </summary> 
				public BlobMember.Statuses Status { get; protected set; }
			}
		}

		/// <summary>
		/// Gets multiple unencrypted shared blobs.
		/// </summary>
		/// <param name="searchParameters">Search parameters.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <param name="callback">Success callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public IAsyncAPICall<TAccount,GetBlobsResponse> GetBlobs(
			Dictionary<string,string> searchParameters,
			string authToken,
			Action<GetBlobsResponse> callback,
			Action<APIError> errorCallback)
		{
			// Make the request
			return Connection.GetObject<GetBlobsResponse>("shared_blobs", searchParameters, authToken, callback, errorCallback, null);
		}

		/// <summary>
		/// Gets a shared blob.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <param name="callback">Success callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public IAsyncAPICall<TAccount,GetBlobResponse> GetBlob(
			string id,
			string authToken,
			Action<GetBlobResponse> callback,
			Action<APIError> errorCallback)
		{
			// Make the request
			return Connection.GetObject<GetBlobResponse>("shared_blobs/"+id, null, authToken, callback, errorCallback, null);
		}

		/// <summary>
		/// Creates an unencrypted shared blob.
		/// </summary>
		/// <param name="request">Create blob request.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <param name="callback">Success callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public IAsyncAPICall<TAccount,GetBlobResponse> CreateBlob(
			CreateBlobRequest request,
			string authToken,
			Action<GetBlobResponse> callback,
			Action<APIError> errorCallback)
		{	
			// Make the call
			return Connection.UploadObject<GetBlobResponse>(
				"shared_blobs", 
				"POST", 
				authToken, 
				request,
				callback,
				errorCallback,
				null);
		}

		/// <summary>
		/// Updates an unencrypted shared blob.
		/// </summary>
		/// <param name="request">Update Blob request.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <param name="callback">Success callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public IAsyncAPICall<TAccount,GetBlobResponse> UpdateBlob(
			UpdateBlobRequest request,
			string authToken,
			Action<GetBlobResponse> callback,
			Action<APIError> errorCallback)
		{	
			// Make the call
			return Connection.UploadObject<GetBlobResponse>(
				"shared_blobs/"+request.SharedBlob.Id, 
				"PUT", 
				authToken, 
				request,
				callback,
				errorCallback,
				null);
		}

		/// <summary>
		/// Deletes an unencrypted shared blob.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <param name="callback">Success callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public IAsyncAPICall<TAccount,GetBlobResponse> DeleteBlob(
			string id,
			string authToken,
			Action<GetBlobResponse> callback,
			Action<APIError> errorCallback)
		{	
			// Make the call
			return Connection.UploadObject<GetBlobResponse>(
				"shared_blobs/"+id,
				"DELETE", 
				authToken,
				null,
				callback,
				errorCallback,
				null);
		}

		/// <summary>
		/// Updates an unencrypted shared blob membership.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="request">Update Blob Membership request.</param>
		/// <param name="authToken">Authentication token.</param>
		/// <param name="callback">Success callback.</param>
		/// <param name="errorCallback">Error callback.</param>
		public IAsyncAPICall<TAccount,GetBlobResponse> UpdateBlobMembership(
			string id,
			UpdateBlobMembershipRequest request,
			string authToken,
			Action<GetBlobResponse> callback,
			Action<APIError> errorCallback)
		{	
			// Make the call
			return Connection.UploadObject<GetBlobResponse>(
				"shared_blobs/"+id+"/members", 
				"PUT", 
				authToken, 
				request,
				callback,
				errorCallback,
				null);
		}
	}
}
