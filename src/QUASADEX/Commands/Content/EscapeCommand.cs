/*
 * Language command and expression factor. The syntax stores the QUOTE keyword in Action through
 * MakeString and stores the label that follows in Argument.
 */
namespace QUASADEX.Commands.Content
{
	[Common.SyntaxSpecificationAttribute("\r\n        (\r\n            QUOTE . Action = MakeString($) .\r\n        )\r\n        LabelSyntax . Argument = $ .\r\n    ")]
	public class EscapeCommand : QUASADEX.Language.Commands.LanguageCommand, QUASADEX.Commands.ICommandBase, QUASADEX.Commands.ICommandWithResult, QUASADEX.Language.Abstract.IExpressionFactor
	{
		public object Action;

		public object Argument;
	}
}
