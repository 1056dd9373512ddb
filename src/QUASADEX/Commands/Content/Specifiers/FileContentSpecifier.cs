/*
 * Content specifier that refers to its content through an untyped Handle.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
	public class FileContentSpecifier : QUASADEX.Commands.ContentSpecifier
	{
		public object Handle;
	}
}
