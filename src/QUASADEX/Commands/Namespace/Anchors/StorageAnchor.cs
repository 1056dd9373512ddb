/*
 * Describes an anchor formed from a storage, given either as a storage locator or as a translated
 * asset, followed by a required keyword collection kept as the qualifier.
 */
using Common;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Namespace.Anchors
{
	/// <summary>
	/// Exactly one storage form is chosen, and the keyword collection must follow it.
	/// </summary>
	[SyntaxSpecification(@"
        (
            StorageLocator . Storage = $ .
        |
            asset . Storage = Translate($) .
        )
        KeywordCollection . Qualifier = $ . 
    ")]
	/*****************************************************************************************/
	public class StorageAnchor : Anchor
	{
		/*****************************************************************************************/
		public object Storage;
		
		/*****************************************************************************************/
		public IQualifier Qualifier;
	}
}
