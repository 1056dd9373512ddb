/*
 * Binds a logical URI to an XSLT content specifier.
 */
namespace QUASADEX.Commands.Content
{
	public class XmlStylesheetBinding
	{
		public string LogicalURI;

		public QUASADEX.Commands.ContentSpecifier XSLT;
	}
}
