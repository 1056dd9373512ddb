/*
 * Names a control type and its components, tagged for ConsoleResultToHtmlConverter.
 */
namespace QUASADEX.Commands.Console
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ConsoleResultToHtmlConverter")]
	public class ConsolePageDescriptor
	{
		public string ControlType;

		public string[] ComponentNames;
	}
}
