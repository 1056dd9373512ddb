/*
 * Models how a temporary namespace is located: a USE clause picks one of three data-free specifier
 * subclasses and an ON clause gives a catalog. The grammar writes those clauses into
 * NamespaceTemporaryLocator's UseStorage and Storage fields. Because the braces let either clause
 * repeat, a later one overwrites an earlier value, and an omitted clause leaves its field null. A
 * new storage kind has to derive from TemporaryFileSystemSpecifier, the type UseStorage is
 * declared as.
 */
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;

using Common;

namespace QUASADEX.Commands.Namespace.Locators
{
	/*****************************************************************************************/
	public abstract class TemporaryFileSystemSpecifier : Specifier
	{
	}

	/// <summary>
	/// Marker specifiers; their type alone selects the temporary storage kind.
	/// </summary>
	[SyntaxSpecification]
	/*****************************************************************************************/
	public class LocalTemporaryFileSystemSpecifier : TemporaryFileSystemSpecifier
	{
	}

	/// <summary>
	/// It has no fields, so code reading UseStorage can tell this kind apart only by its runtime
	/// type.
	/// </summary>
	[SyntaxSpecification]
	/*****************************************************************************************/
	public class VolatileStorageFileSystemSpecifier : TemporaryFileSystemSpecifier
	{
	}

	/// <summary>
	/// It holds no state, so any two instances of this type select the same storage kind.
	/// </summary>
	[SyntaxSpecification]
	/*****************************************************************************************/
	public class StorageTemporaryFileSystemSpecifier : TemporaryFileSystemSpecifier
	{
	}

	/// <summary>
	/// Both clauses are optional; UseStorage selects the temporary storage kind and ON sets the
	/// catalog.
	/// </summary>
	[SyntaxSpecification(@"
        {
            USE TemporaryFileSystemSpecifier . UseStorage = $ .
        |
            ON CatalogSpecifier . Storage = $ .
        }
    ")]
	/*****************************************************************************************/
    public class NamespaceTemporaryLocator : NamespaceLocator
	{
		/*****************************************************************************************/
		public TemporaryFileSystemSpecifier UseStorage;

		/*****************************************************************************************/
		public object Storage;
	}	
}
