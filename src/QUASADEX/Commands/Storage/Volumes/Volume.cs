/*
 * Declares volume argument, status and update types. VolumeSpecifier parses one of four
 * alternatives into Argument. VolumeStatusCollection exposes its status array as records.
 * VolumeUpdateDescriptor pairs a volume key and an original key with numbered ranges, each of
 * which points to a stream locator.
 */
namespace QUASADEX.Commands.Storage.Volumes
{
	[Common.SyntaxSpecification(@"
        (
            FILE NamespacePathSpecifier . Argument = $ .
        |
            FROM ICommandWithVolumeResult . Argument = $ .
        |
            general-string . Argument = MakeString($) .
        |
            identifier-with-suffix . Argument = Translate($) .
        )
    ")]
	public class VolumeSpecifier
	{
		public object Argument;
	}

  public class VolumeStatusCollection : RecordSource<VolumeStatusResult>
  {
    public VolumeStatusResult[] List;
    /// <summary>
    /// Returns the array itself, so a null List yields null rather than an empty sequence.
    /// </summary>
    public override System.Collections.Generic.IEnumerable<object> GetRecords() => List;
  }

  [Attributes.HtmlConverter( "StorageLocatorToHtmlConverter" )]
  public class VolumeStatusResult
  {
    public BinaryIdentifier VolumeKey;
    public string VolumePath;
    public ObjectState State;
    public string Format;
    public long AllocationTop;
    public long BytesUsed;
    public string Label;
  }

  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)297 )]
  public class VolumeUpdateDescriptor
  {
    [Attributes.SerializationSyntax(1)]
    public byte[] VolumeKey;

    [Attributes.SerializationSyntax(2)]
    public byte[] OriginalVolumeKey;

    [Attributes.SerializationSyntax(3)]
    public VolumeUpdateRange[] Ranges;
  }

  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)298 )]
  public class VolumeUpdateRange
  {
    /// <summary>
    /// Start and Limit are stored as given; nothing here checks that Start does not exceed Limit.
    /// </summary>
    [Attributes.SerializationSyntax(1)]
		public long Start;
    
    [Attributes.SerializationSyntax(2)]
		public long Limit;

    [Attributes.SerializationSyntax(3)]
		public byte[] Digest;

		[Attributes.SerializationSyntax( 4 )]
		public StreamLocator Locator;
  }
}
