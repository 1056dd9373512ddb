/*
 * Holds the options for opening a chain. The syntax offers AS, ON, an anchor, TYPE and LABEL as
 * alternatives, and each one sets a single field. A repeated clause overwrites the earlier value.
 */
namespace QUASADEX.Commands.Chain
{
    [Common.SyntaxSpecificationAttribute(@"
        {
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            Anchor . Anchor = $ .
        |
            TYPE ChainKind . Kind = $ .
        |
            LABEL LabelSyntax . Label = $ .
        }
    ")]
	public class ChainOpenCommand : QUASADEX.Commands.Chain.ChainCommand, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		public object Actor;

		public object Catalog;

		public object Anchor;

		public QUASADEX.StereoTypes.ChainKind Kind;

		public object Label;
	}
}
