/*
 * Console status record with user display and identity, URLs, domain and target identifier,
 * rendered by ConsoleResultToHtmlConverter.
 */
namespace QUASADEX.Commands.Console
{
	[QUASADEX.Attributes.HtmlConverterAttribute("ConsoleResultToHtmlConverter")]
	public class ConsoleStatusResult
	{
		public object UserDisplay;

		public object UserIdentity;

		public string URL;

		public string SearchCatalogURI;

		public QUASADEX.Commands.BinaryIdentifier TargetIdentifier;

		public string UserURI;

		public string Domain;
	}
}
