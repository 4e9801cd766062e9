using System;
using System.Collections.Generic;
using JsonFx.Json;
using ClientSDK.Utils;

namespace ClientSDK.Renrevel {
  /// <summary>
  /// Base account.  When you define your own account type, you may extend this class or implement
  /// IdReferenceable.  Encrypted fields are only accessible by the server and any client devs that
  /// you wish to share the encryption key with.
  /// </summary>
  /// <typeparam name="TPrivate">Private encrypted data type.</typeparam>
  /// <typeparam name="TPublic">Public data type.</typeparam>
  public abstract class BaseAccount<TPrivate, TPublic, TFriendData> 
    where TPrivate : class, new() 
    where TPublic : class, new() 
    where TFriendData : class {
    protected Dictionary<string, object> _clientData;
    protected EncryptedObject<TPrivate> _privateData;
    protected EncryptedObject<TPublic> _publicData;

    /// <summary>
    /// Implement this class to create your own account type.
    /// </summary>
    public BaseAccount() {
      // The encrypted wrappers must exist before the PrivateData and PublicData setters below run,
      // because those setters call Set on them. Reordering these lines throws
      // NullReferenceException.
      _privateData = new EncryptedObject<TPrivate>();
      _publicData = new EncryptedObject<TPublic>();
      PrivateData = new TPrivate();
      PublicData = new TPublic();
      Providers = new List<ProviderEntry<TFriendData>>();
      // A fresh GUID until a deserialized "_id" replaces it.
      Id = Guid.NewGuid().ToString();
      DisplayName = string.Empty;
      CreatedAt = DateUtils.ServerTime;
      _clientData = new Dictionary<string, object>();
      // DataVersion reads "undefined" until the server supplies a version.
      DataVersion = new VersionData("undefined");
    }

    /// <summary>
    /// Global immutable identifier for your account.  This account will always refer to the same data.
    /// </summary>
    [JsonName("_id", JsonFx.Json.JsonNameAttribute.ReadWriteMode.ReadWrite)]
    public string Id { get; protected set; }
    /// <summary>
    /// The readable display name for this account.
    /// </summary>
    public string DisplayName { get; protected set; }
    /// <summary>
    /// The version of this account object.
    /// </summary>
    public int Version { get; set; }
    public VersionData DataVersion { get; set; }
    public string AuthToken { get; set; }

    public List<ProviderEntry<TFriendData>> Providers { get; protected set; }

    /// <summary>
    /// A null Providers list counts as having none. A match is on provider type only, with any Uid.
    /// </summary>
    public bool HasProvider(ProviderType provider) {
      if (Providers == null) {
        return false;
      }

      foreach (var providerEntry in Providers) {
        if (providerEntry.Provider == provider) {
          return true;
        }
      }

      return false;
    }

    public DateTime CreatedAt { get; protected set; }
    /// <summary>
    /// Not initialized by the constructor, so this is null until assigned.
    /// </summary>
    public List<string> DeviceIds { get; set; }

    /// <summary>
    /// Client based data is always read from the server and written to the server exactly as is.  This data
    /// is never interpreted by the server in any way.  You should use this data instead of the encrypted data
    /// if you do not wish to share an encryption key with other client devs.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, object> ClientData {
      // The field is recreated if it has been set to null, so this getter never returns null.
      get {
        if (_clientData == null)
          _clientData = new Dictionary<string, object>();

        return _clientData;
      }
    }

    [JsonIgnore]
    public TPrivate PrivateData {
      // The first read after deserialization decrypts and parses the stored data. Later reads
      // return the same object.
      get { return _privateData.Get(); }
      set { _privateData.Set(value); }
    }

    [JsonIgnore]
    public TPublic PublicData {
      get { return _publicData.Get(); }
      set { _publicData.Set(value); }
    }
  }
}
