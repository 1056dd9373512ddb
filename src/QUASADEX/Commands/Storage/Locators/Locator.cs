/*
 * Declares the storage locator hierarchy. Abstract bases split bound locators, here the
 * domain-named one, from unbound locators, which carry a single Location string. Concrete
 * subclasses add only the field or constructor they need. Types with a SerializationSyntax
 * identifier and numbered fields are the serialized ones. The ToString overrides render the type
 * name with the key value in parentheses.
 */
namespace QUASADEX.Commands.Storage.Locators
{
  using QUASADEX.Commands.Deployment;

  public abstract class BoundStorageLocator : StorageLocator { }

  public class CascadeStorageLocator : ConceptualStorageLocator
  {
    public string[] URIs;
  }

  public class ContingentStorageLocator : NetworkStorageLocator { }

	public class DatabaseStorageLocator : UnboundStorageLocator { }

  public class DirectStorageLocator : AdapterStorageLocator
  {
    public object Handle;
    public DirectStorageLocator( object handle ) { Handle = handle ; }
    /// <summary>
    /// The null-conditional call means a null Handle prints as "DirectStorageLocator()".
    /// </summary>
    public override string ToString() => GetType().Name + "(" + Handle?.ToString() + ")";
  }

	[Common.SyntaxSpecification( "dotted-string . Domain = $ ." )]
  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)148 )]
  public class DomainStorageLocator : BoundStorageLocator
  {
    [Attributes.SerializationSyntax( 1 )]
		public string Domain;
    
		public DomainStorageLocator() { }
    public DomainStorageLocator( string domain ) { Domain = domain; }
    public override string ToString() => GetType().Name + "(" + Domain + ")";
  }

  public class HCDStorageLocator : UnboundStorageLocator { }

  public class NamespaceFileStorageLocator : AdapterStorageLocator
  {
    public object Locator;
  }

  /// <summary>
  /// Supplies Location and ToString to every unbound subclass, so a NetworkStorageLocator with
  /// Location "x" prints as "NetworkStorageLocator(x)". A null Location prints empty parentheses.
  /// </summary>
  public abstract class UnboundStorageLocator : AdapterStorageLocator
	{
		[Attributes.SerializationSyntax( 16 )]
    public string Location;

    public override string ToString()
    {
      return GetType().Name + "(" + Location + ")";
    }
  }

  [Attributes.SerializationSyntax( (Attributes.SyntaxIdentifier)149 )]
  public class NetworkStorageLocator : UnboundStorageLocator
  {
    public NetworkStorageLocator() { }
    public NetworkStorageLocator( string location ) { Location = location; }

    /// <summary>
    /// Besides Location, this records the locator the new one was derived from in OriginalLocator,
    /// a field inherited from a base class.
    /// </summary>
    public NetworkStorageLocator( string location, StorageLocator original )
    {
      Location = location;
      OriginalLocator = original;
    }
  }

  public class ValidatedNetworkStorageLocator : NetworkStorageLocator
  {
    public ValidatedNetworkStorageLocator() { }
    public ValidatedNetworkStorageLocator( string location, StorageLocator originallocator )
    {
      Location = location;
      OriginalLocator = originallocator;
    }
  }

  public class SessionStorageLocator : AdapterStorageLocator
  {
    public QUASADEX.RuntimeTypes.ObjectReference Reference;
  }

  public class VolatileStorageLocator : UnboundStorageLocator { }
}
