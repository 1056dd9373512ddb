/*
 * Describes an anchor that wraps a required base anchor and may name a catalog and a factory
 * command sequence, and it inherits an Identity field from AnchorPersonalized.
 */
using Common;
using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Namespace.Anchors
{
	[SyntaxSpecification(@"
        Anchor . BaseAnchor = $ .
        {
            ON CatalogSpecifier . Catalog = $ .
        |
            FACTORY 
            '{'
                CommandSequence . Factory = $ .
            '}'
        }
    ")]
	/*****************************************************************************************/
	public class DynamicAnchor : AnchorPersonalized
	{
		/*****************************************************************************************/
        public Anchor BaseAnchor;

		public object Catalog;
		/// <summary>
		/// Holds the command sequence parsed between the FACTORY braces, not the result of running
		/// it.
		/// </summary>
		public object Factory;
    }	
}
