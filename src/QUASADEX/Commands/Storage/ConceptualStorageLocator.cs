/*
 * Builds a locator hierarchy with no logic: ConceptualBoundStorageLocator narrows the abstract
 * ConceptualStorageLocator, and the concrete locators below them differ only by type, attributes
 * and, for the temporary locator, one untyped KindRequested field.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Storage
	{

	public abstract class ConceptualStorageLocator : StorageLocator
		{
		}

	public abstract class ConceptualBoundStorageLocator : ConceptualStorageLocator
		{
		}

	[ SerializationSyntax (SyntaxIdentifier.DefaultStorageLocator) ]
	[ SyntaxSpecification ]
	public class DefaultStorageLocator : ConceptualBoundStorageLocator
		{
		}

	[ SyntaxSpecification ]
	public class SuperiorStorageLocator : ConceptualBoundStorageLocator
		{
		}

	[ SyntaxSpecification ]
	public class IdentityInformationStorageLocator : ConceptualBoundStorageLocator
		{
		}

	/// <summary>
	/// Derives straight from the unbound base, unlike every other concrete locator here, which
	/// derives from ConceptualBoundStorageLocator.
	/// </summary>
	[ SerializationSyntax (SyntaxIdentifier.SessionCacheStorageLocator) ]
	[ SyntaxSpecification ]
	public class SessionCacheStorageLocator : ConceptualStorageLocator
		{
		}

	public class TemporaryStorageLocator : ConceptualBoundStorageLocator
		{
		public object KindRequested;
		}
	}
