/*
 * Empty abstract base for the extraction rules that ExtractCommand.WithRule accepts.
 */
namespace QUASADEX.Commands.Content.Parameters
{
	public abstract class ExtractParameter
	{
	}
}
