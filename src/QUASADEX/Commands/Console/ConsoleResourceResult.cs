/*
 * Resource identifier paired with ready-made HTML, tagged for ConsoleResultToHtmlConverter.
 */
namespace QUASADEX.Commands.Console
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ConsoleResultToHtmlConverter")]
	public class ConsoleResourceResult
	{
		public string ResourceIdentifier;

		public string HtmlContent;
	}
}
