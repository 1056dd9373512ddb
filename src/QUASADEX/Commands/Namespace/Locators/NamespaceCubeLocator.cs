/*
 * Describes a namespace locator built from an anchor, a storage, an acting identity and an
 * application template, each set by an optional, repeatable clause. The ON clause offers five ways
 * to name the storage. Its FILE form goes through SetFileStore, which wraps the parsed path in a
 * file storage locator.
 */
using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;

using Common;

namespace QUASADEX.Commands.Namespace.Locators
{
	/// <summary>
	/// ON number stores a long and ON url-string stores a string, so Storage may be a translated
	/// identifier, a long, a string, a catalog specifier or a file storage locator.
	/// </summary>
	[SyntaxSpecification(@"
        {
            Anchor . Anchor = $ .
        |
            ON 
            (
                identifier-with-suffix . Storage = Translate($) . 
            |
                number . Storage = MakeLong($) .
            |
                FILE NamespacePathSpecifier . SetFileStore($) .
            |
                CatalogSpecifier . Storage = $ .
            |
                url-string . Storage = MakeString($) .
            )
        |
            AS IdentitySpecifier . Actor = $ .
        |
            WITH 
            (
                NamespaceTemplateStereoType . ApplicationTemplate = $ .
            |
                quoted-string . ApplicationTemplate = MakeString($) .
            )
        }
    ")]
	/*****************************************************************************************/
	public class NamespaceCubeLocator : NamespaceLocator
	{
		/*****************************************************************************************/
		public object Storage;

		/*****************************************************************************************/
		public Anchor Anchor;

		/*****************************************************************************************/
		public object Actor;

		/// <summary>
		/// Either a template stereotype or a quoted string turned into a string.
		/// </summary>
		public object ApplicationTemplate;

		/*****************************************************************************************/
		private void SetFileStore(object argument)
		{
			// The parsed path becomes the wrapper's Locator, so Storage holds the wrapper, not the
			// path itself.
			Storage = new Storage.Locators.NamespaceFileStorageLocator { Locator = argument };
		}
	}
}
