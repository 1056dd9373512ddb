/*
 * Binary content specifier subtype with no members of its own. Constructors are not inherited, so
 * it has only the parameterless one.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
	public class DigestContentSpecifier : QUASADEX.Commands.Content.Specifiers.BinaryContentSpecifier
	{
	}
}
