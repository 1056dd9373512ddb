using System;

namespace QUASADEX.Commands.Storage
{
  // Storage commands, also including runtime stream and cache commands.

  [Attributes.HelpGroup("General")]
  public abstract class StorageCommand : ICommandBase { }
	
	[Common.SyntaxSpecification]
	public class StorageListCommand : StorageCommand { }
	
  // Lookup storage identifiers against scopes or other registers, does not open item.
	public class StorageLookupCommand : StorageCommand
	{
    /// <summary>
    /// Identifier to look up, in whatever form the caller supplies; nothing is opened.
    /// </summary>
    public object Locator;
	}
	
  // Returns the all storage that is visible to the current agent. Comprises
  // all storage directly registered in the service consumer's state, and all
  // storage accessible through sessions of the current agent.
	public class StorageManagerGetCommand : StorageCommand { }

  // Carries the common elements for open runtime commands, i.e. identifier to
  // open, used credential, and possibly context to resolve the identifier in.
	public abstract class StorageOpenCommand : StorageCommand, Interfaces.ICommandWithStorageResult
	{
		/// <summary>
		/// Serialization tags 1 and 2 fix the wire order of Credential and Location, so renumbering
		/// breaks stored or sent commands.
		/// </summary>
		[Attributes.SerializationSyntax(1)]
    public object Credential;
    
		[Attributes.SerializationSyntax(2)]
    public object Location;
	}

  // Open a temporary runtime instance. Should possibly retain parameters
  // later such as expected result items, size indications, access pattern.
	[Common.SyntaxSpecification(@"
        {
            WITH ATTACHMENTS . RequireAttachmentSupport = 1 .
        |
            IDENTIFIER general-string . Identifier = $ .
        }
    ")]
	public class StorageOpenTemporaryCommand : StorageCommand, Interfaces.ICommandWithStorageResult
	{
		/// <summary>
		/// Set from the IDENTIFIER clause; stays null when only WITH ATTACHMENTS is given.
		/// </summary>
		public string Identifier;		
    /// <summary>
    /// WITH ATTACHMENTS sets this to true; without that clause it stays false.
    /// </summary>
    public bool RequireAttachmentSupport;	
	}

  // Variation of QueryCommand with respect to storage locator argument.
	public class StorageQueryCommand : StorageCommand
	{
    /// <summary>
    /// Storage locator argument used in place of the plain query argument.
    /// </summary>
    public object Argument;
	}

  public class StorageReadStreamCommand : StorageCommand, Interfaces.ICommandWithStreamResult
	{
    public object Argument;
	}
	
	public class StorageRegisterCommand : StorageCommand
	{
    public object Argument;
	}

  // Resolves a locator.
  // For a number this is an item in the repository.
  // For a string this is a local identifier in a volume in the service consumer's state.
  // For a path URI or identifier with extension for HCD, this is a local volume if available.

  [Common.SyntaxSpecification(@"
        [
            ExpressionSyntax . Locator = $ .
        ]
    ")]
  public class StorageResolveCommand : StorageCommand, ICommandWithResult
  {
    /// <summary>
    /// The grammar makes the expression optional, so Locator may be null when no argument follows
    /// the command.
    /// </summary>
    public object Locator;
  }

  [Common.SyntaxSpecification]
  public class StorageStatusCommand : StorageCommand
  {
    // Returns status of all open volumes with content.
  }

	/// <summary>
	/// FROM and TO may each appear in any order, and either may be left out, so Source or
	/// Destination can be null.
	/// </summary>
	[Common.SyntaxSpecification(@"
        {
            FROM VolumeSpecifier . Source = $ .
        |
            TO VolumeSpecifier . Destination = $ .
        }
    ")]
  public class StorageVolumeCopyCommand : StorageCommand
  {
    public object Source;
    public object Destination;
  }

	/// <summary>
	/// The anchor is required and comes first; ON, CREATE and AS are optional and may appear in any
	/// order.
	/// </summary>
	[Common.SyntaxSpecification(@"
        Anchor . Anchor = $ .
        {
            ON CatalogSpecifier . Storage = $ .
        |
            CREATE . Create = MakeLong(1) .
        |
            AS IdentitySpecifier . Actor = $ .
        }
    ")]
  public class StorageVolumeOpenCommand : StorageCommand, ICommandWithResult, Interfaces.ICommandWithVolumeResult
  {
    public object Actor;
    public object Anchor;
    public object Storage;
    /// <summary>
    /// CREATE stores a long of 1 rather than a bool, so a check has to test for a non-null or
    /// non-zero object.
    /// </summary>
    public object Create;
  }

  // Return status of an individual open volume.

	[Common.SyntaxSpecification(@"
        identifier-with-suffix . Volume = Translate($) .
        {
            general-string . AddAction(MakeString($)) .
        }
    ")]
  public class StorageVolumeStatusCommand : StorageCommand, ICommandWithResult
	{
    /// <summary>
    /// Holds the translated identifier-with-suffix form of the volume name, not the raw text.
    /// </summary>
    public object Volume;
    private void AddAction(object argument) => Actions.Add(argument);
    /// <summary>
    /// Initialized at declaration because AddAction does not check for null, unlike
    /// StorageCacheStatusCommand.
    /// </summary>
    public System.Collections.Generic.List<object> Actions = new System.Collections.Generic.List<object>();
  }

  // Types for a round-tripping of a locator should be in the QUASADEX.Commands.Storage
  // even if the definitions themselves are in the QUASADEX.Commands.Storage.Locators
  // namespace.

  public class StreamLocatorTypeSet : Common.ITypeSet
  {
    /// <summary>
    /// Every concrete stream locator that round-trips must be listed here, otherwise it cannot be
    /// resolved from the base StreamLocator type.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Type> GetTypes()
    {
      return new Type[] {
        typeof( QUASADEX.Commands.StreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.DigestStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.StorageStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.EncryptedStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.FragmentedStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.CompressedStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.SectionStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.CombinationStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.NamespaceStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.PackageStreamLocator ),
        typeof( QUASADEX.Commands.Storage.Locators.Streams.EmptyStreamLocator ),
      };
    }
  }
}
