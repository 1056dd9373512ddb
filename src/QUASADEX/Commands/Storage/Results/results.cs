namespace QUASADEX.Commands.Storage.Results
{

	public class StorageCacheStreamStatus
	{
		public BinaryIdentifier Digest;
		public object State;
    public long Length;
    public object Value;
    public object FrozenBy;
		/// <summary>
		/// PinCount is kept apart from PinnedBy, so the two are not checked to agree.
		/// </summary>
		public int PinCount;
    public int NumberOfReaders;
		public object[] PinnedBy;
	}

	[Attributes.HtmlConverter( "StorageLocatorToHtmlConverter" )]
	public class StorageCacheStatus
	{
		public long CreateCount;
		public int ActiveCount;
		public int CachedCount;
		public long FrozenBytes;
		public long CachedBytes;
		public long VolatileBytes;
		public long LoadSuccess;
		public long LoadError;
    public long LoadBytes;
		
		/// <summary>
		/// Holds per-stream detail, requested through the STREAMS action.
		/// </summary>
		public StorageCacheStreamStatus[] Streams;
	}

	public class StorageItemInfo
	{
		public byte[] Key;
    public long ContentLength;
    public int[] QR;
    public byte[][] PolicyKeys;
    public int Valuation;
    public long Sequence;
  }

  public class StorageRuntimeStreamCollection : RecordSource<StorageRuntimeStreamStatus>
  {
    public System.Collections.Generic.List<StorageRuntimeStreamStatus> Streams;
    /// <summary>
    /// Returns the list as is; a null Streams yields null.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<object> GetRecords() => Streams;
  }

  public class StorageRuntimeStreamStatus
  {
    public object Implementation;
    public long FileSize;
    public string DebugString;
  }

  // The list of registered storage.

  [Attributes.HtmlConverter( "StorageLocatorToHtmlConverter" )]
  public class StorageStatusCollection : RecordSource<StorageStatusItem>
	{
    public string HomeDomain;
    public string SuperiorDomain;
    public string UserDomain;

    public object DefaultStorage;
    public object UserStorage;

    public override System.Collections.Generic.IEnumerable<object> GetRecords()
    {
      // Only Items become records; the domain and storage fields stay outside the record rows.
      return Items;
    }

    public System.Collections.Generic.List<StorageStatusItem> Items =
      new System.Collections.Generic.List<StorageStatusItem>();
  }
  

  public class StorageStatusItem
  {
    // PCFS ID of present instance.

    public long ID;

    // Storage ID of the volume.

    public BinaryIdentifier StorageID;

    // The state of the volume.

    public ObjectState State;

    // The storage type.

    public StereoType Kind;

    // The original locator used to open the volume.

    [Attributes.HtmlHiddenCell]
    public StorageLocator Locator;

    // The identity associated with the volume, if any.

    public object Actor;

    // Implementation object, or class representing a system implementation
    // object, or a non-PCFS IO object managed by the system.
    
    public object Implementation;

    // Used for a path (volume) or URI (HCD) with a volume open in this instance.

    [Attributes.HtmlHiddenCell]
    public string URI;
    
    /// <summary>
    /// Key under which this entry is registered; set through WithKey.
    /// </summary>
    public string EntryKey;

    /// <summary>
    /// Returns the same instance so the key can be set inline while building a list.
    /// </summary>
    public StorageStatusItem WithKey( string key )
    {
      EntryKey = key;
      return this;
    }
  }
  
  public class StorageStreamInfo
  {
    // Will be associated with a file-only stream in a temporary volume.

    public BinaryIdentifier TransferKey;
  }
  
  public class StorageStreamInfoCollection
  {
    public System.Collections.Generic.List<StorageStreamInfo> Streams =
      new System.Collections.Generic.List<StorageStreamInfo>();
  }
}
