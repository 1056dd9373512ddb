/*
 * Result-producing content command holding one untyped argument to convert.
 */
namespace QUASADEX.Commands.Content
{
	public class ConvertToContentSpecifierCommand : QUASADEX.Commands.Content.ContentCommand, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		public object Argument;
	}
}
