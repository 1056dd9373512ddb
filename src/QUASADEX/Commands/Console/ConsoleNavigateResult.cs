/*
 * Result of a console navigation, holding the resulting URL string.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleNavigateResult
	{
		public string URL;
	}
}
