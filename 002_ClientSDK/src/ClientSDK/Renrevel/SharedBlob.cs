using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using ClientSDK.Utils;

namespace ClientSDK.Renrevel
{
	// Note to developers.
	// The SharedBlob, TPrivate, TPublic, and TMemberProps must be
	// serializable json ojects when used with the SharedBlobClient.

	/// <summary>
	/// Represents a shared blob without an encrypted data portion.
	/// </summary>
	public abstract class SharedBlob
	{
		// Json serializable fields
		[JsonName("_id", JsonNameAttribute.ReadWriteMode.ReadOnly)]
		public string Id;
		public AccessTypes AccessType;
		public Dictionary<string,object> Props;
		public int Version;
		
		/// <summary>
		/// Enum listing available access types.
		/// </summary>
		public enum AccessTypes
		{
			PUBLIC,
			RESTRICTED, 
			PRIVATE
		}
	}

	/// <summary>
	/// Represents a shared blob with both encrypted and unencrypted portions.
	/// </summary>
	public class SharedBlob<TPrivate, TPublic, TMember, TMemberProps> : SharedBlob
		where TPrivate : class
		where TPublic : class
		where TMemberProps : class
		where TMember : BlobMember<TMemberProps>
	{
		/// <summary>
		/// Shared blob members
		/// </summary>
		[JsonName("members", JsonNameAttribute.ReadWriteMode.ReadOnly)]
		protected TMember[] _members{ set {
			// Each members array that is read in replaces the whole dictionary rather than merging
			// into it.
			Members = new Dictionary<string, TMember>();
			foreach(TMember member in value)
			{
				// Members are keyed by AccountId, so a later member with the same account
				// overwrites the earlier one. A null array throws at the foreach.
				Members[member.AccountId] = member;
			}
		}}

		/// <summary>
		/// Shared blob members
		/// </summary>
		[JsonIgnore]
		public Dictionary<string, TMember> Members { get; protected set; }
	
		// Encrypted blobs.
		protected EncryptedObject<TPrivate> _privateData;
		protected EncryptedObject<TPublic> _publicData;

		/// <summary>
		/// JsonIgnore keeps the decrypted view out of serialization.
		/// </summary>
		[JsonIgnore]
		public TPrivate PrivateData
		{
			get
			{
				// Throws NullReferenceException if _privateData has not been assigned.
				return _privateData.Get();
			}
			set
			{
				_privateData.Set(value);
			}
		}

		[JsonIgnore]
		public TPublic PublicData
		{
			get
			{
				// Throws NullReferenceException if _publicData has not been assigned.
				return _publicData.Get();
			}
			set
			{
				_publicData.Set(value);

			}
		}
	}

	/// <summary>
	/// This non-generic base lets code name BlobMember.Roles and BlobMember.Statuses without type
	/// arguments, as SharedBlobClient does.
	/// </summary>
	public abstract class BlobMember
	{
		public BlobMember()
		{

		}

		// Json serializable fields
      	[JsonName("_id", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public string Id { get; protected set; }
		public string AccountId { get; protected set; }
		public Roles Role { get; protected set; }
		public Statuses Status { get; protected set; }

		/// <summary>
		/// Enum listing shared blob member roles.
		/// </summary>
		public enum Roles
		{
			READER,
			WRITER,
			ADMIN
		}

		/// <summary>
		/// Enum listing shared blob member statuses.
		/// </summary>
		public enum Statuses
		{
			CREATED,
			PENDING_APPROVAL,
			PENDING_ACCEPTANCE,
			ACTIVE,
			REJECTED,
			DECLINED,
			BANNED
		}
	}

	/// <summary>
	/// Only this generic level adds Props, typed by the member-data parameter.
	/// </summary>
	public abstract class BlobMember<TMemberProps> : BlobMember
	{
		protected BlobMember() : base() {}
		public TMemberProps Props { get; protected set; }
	}

	/// <summary>
	/// Numeric metadata for a shared blob search.
	/// </summary>
	public class BlobMetadata
	{
		/// <summary>
		/// The limit of the shared blobs returned from the current search.
		/// </summary>
		public int Limit;
		
		/// <summary>
		/// Number of records.
		/// </summary>
		public int NumRecords;
			
		/// <summary>
		///Reference to the total number of records available given the searched parameters. 
		/// </summary>
		public int TotalRecords;
		
		/// <summary>
		/// The current offset of the number of records from the beginning.
		/// </summary>
		public int Offset;
	}
}
