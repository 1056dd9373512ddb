/*
 * Prefix and namespace URI pair, parsed as identifier = label, with the prefix converted by
 * MakeString.
 */
namespace QUASADEX.Commands.Content.Parameters
{
    [Common.SyntaxSpecificationAttribute(@"
        identifier . Prefix = MakeString($) .
        '='
        LabelSyntax . NamespaceURI = $ .
    ")]
    public class XmlNamespaceBinding
	{
		public object Prefix;

		public object NamespaceURI;
	}
}
