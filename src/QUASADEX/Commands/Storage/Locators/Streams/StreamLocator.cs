/*
 * Declares stream locators that describe where stream content comes from, many of them by wrapping
 * another locator. Transform locators keep the inner locator in Transfer, StorageStreamLocator
 * pairs a storage with an inner stream locator, and CombinationStreamLocator keeps an ordered
 * list. Types with SerializationSyntax identifiers and numbered fields are the serialized ones.
 * DynamicStreamLocator is the only one that holds delegates instead of data.
 */
namespace QUASADEX.Commands.Storage.Locators.Streams
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class CombinationStreamLocator : StreamLocator
  {
    public List<StreamLocator> Elements = new List<StreamLocator>();

    /// <summary>
    /// AddRange copies the sequence into the list in order, so Elements keeps the caller's
    /// ordering. A null argument makes AddRange throw ArgumentNullException.
    /// </summary>
    public CombinationStreamLocator( IEnumerable<StreamLocator> locators )
    {
      Elements.AddRange( locators );
    }
  }
	
	[Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)131 )]
  public sealed class CompressedStreamLocator : TransformMethodStreamLocator { }

	/// <summary>
	/// The IncludeType attributes name six other locator types in connection with this digest
	/// locator.
	/// </summary>
	[Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)150 )]
	[Common.IncludeType( typeof(EmptyStreamLocator) )]
	[Common.IncludeType( typeof(StorageStreamLocator) )]
	[Common.IncludeType( typeof(FragmentedStreamLocator) )]
	[Common.IncludeType( typeof(CompressedStreamLocator) )]
	[Common.IncludeType( typeof(NamespaceStreamLocator) )]
	[Common.IncludeType( typeof(EncryptedStreamLocator) )]
	public sealed class DigestStreamLocator : StreamLocator
  {
		public DigestStreamLocator() { }

    [Common.GeneratorIgnore] 
		public DigestStreamLocator( byte[] digest )
		{
      // A null digest is rejected here; only the parameterless constructor can leave Digest null.
      Digest = digest ?? throw new ArgumentNullException();
    }

    [Attributes.SerializationSyntax( 1 )]
		public byte[] Digest;
	}


  // A stream locator that will be available sometime in the future.
  // Proper procedure is to call the wait commit method which will wait
  // until the locator is effective, and then another call to
  // resolve.

  public class DynamicStreamLocator : StreamLocator
  {
    /// <summary>
    /// All three delegates are set by whoever builds the locator, and any that stays null throws a
    /// NullReferenceException when invoked.
    /// </summary>
    public Func<bool> IsEffective;
    public Func<StreamLocator> Effective;
    public Action WaitCommit;
  }

  public class EmbeddedResourceStreamLocator : StreamLocator
	{
		public object AssemblyReference;
    public string PathSuffix;
  }

	public sealed class EmptyStreamLocator : StreamLocator { }

	[Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)132 )]
  public sealed class EncryptedStreamLocator : TransformMethodStreamLocator
  {
    [Attributes.SerializationSyntax( 16 )]
		public object AdditionalData;
	}

	[Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)299 )]
  public class FragmentedStreamLocator : TransformMethodStreamLocator { }

	[Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)48 )]
  public class NamespaceStreamLocator : StreamLocator, INamespaceLocator
  {
    public NamespaceStreamLocator() { }
    
    /// <summary>
    /// ToArray snapshots the path sequence, so later changes to the source do not reach Path; a
    /// null path throws ArgumentNullException.
    /// </summary>
    public NamespaceStreamLocator( string container, IEnumerable<string> path )
    {
      Container = container;
      Path = path.ToArray();
    }

    /// <summary>
    /// The params array is stored without copying, so a caller that passes an explicit array shares
    /// it with this locator.
    /// </summary>
    public NamespaceStreamLocator( object container, params string[] path )
    {
      Container = container;
      Path = path;
    }

    [Attributes.SerializationSyntax( 1 )]
    public object Container;

    [Attributes.SerializationSyntax( 2 )]
    public string[] Path;
  }

  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)64 )]
  public class PackageStreamLocator : StreamLocator
  {
		[Attributes.SerializationSyntax( 1 )]
    public object Parent;
    
    [Attributes.SerializationSyntax( 2 )]
		public Deployment.PackageReference Package;
    
		[Attributes.SerializationSyntax( 3 )]
    public string[] Path;
  }

  public class PendingStreamLocator : StreamLocator { }

  public class SectionStreamLocator : TransformStreamLocator
  {
    /// <summary>
    /// Offset and Length are plain longs next to the inherited Transfer; nothing here checks their
    /// range.
    /// </summary>
    public long Offset;
    public long Length;
  }

  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)172 )]
  public class StorageStreamLocator : StreamLocator
  {
    [Attributes.SerializationSyntax( 1 )]
    public object Storage;
    
    [Attributes.SerializationSyntax( 2 )]
    public StreamLocator Stream;

    [Attributes.SerializationSyntax( 3 )]
    public object EncryptionKey;
  }

	/// <summary>
	/// Method uses field number 8, distinct from Transfer's 1 in the base and from AdditionalData's
	/// 16 in EncryptedStreamLocator.
	/// </summary>
	public abstract class TransformMethodStreamLocator : TransformStreamLocator
	{
		[Attributes.SerializationSyntax( 8 )]
		public object Method;
	}

	public abstract class TransformStreamLocator : StreamLocator
	{
    [Attributes.SerializationSyntax( 1 )]
    public StreamLocator Transfer;
  }

  /// <summary>
  /// Unlike the serialized locators in this namespace, these fields have no SerializationSyntax
  /// numbers.
  /// </summary>
  public class ValidatedStreamLocator : StreamLocator
  {
    public StreamLocator Transfer;
    public object Storage;
    public byte[] PlainDigest;
  }
}
