/*
 * Lists content types. A FORMAT clause sets Format, which otherwise stays null.
 */
namespace QUASADEX.Commands.Content
{
	[Common.SyntaxSpecificationAttribute(@"
        {
            FORMAT LabelSyntax . Format = $ .
        }
    ")]
	public class ContentTypeListCommand : QUASADEX.Commands.Content.ContentTypeCommand, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		public object Format;
	}
}
