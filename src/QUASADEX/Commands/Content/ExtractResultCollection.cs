/*
 * Extraction result collection type with no members of its own.
 */
namespace QUASADEX.Commands.Content
{
	public class ExtractResultCollection
	{
	}
}
