/*
 * Carries an anchor to evaluate, with optional actor and catalog. The syntax takes the anchor
 * first, then AS and ON clauses.
 */
namespace QUASADEX.Commands.Catalog
{
    [Common.SyntaxSpecificationAttribute(@"
        Anchor . Anchor = $ .
        {
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        }
    ")]
	public class AnchorEvaluateCommand : QUASADEX.Commands.Catalog.AnchorCommand, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		public object Anchor;

		public object Actor;

		public object Catalog;
	}
}
