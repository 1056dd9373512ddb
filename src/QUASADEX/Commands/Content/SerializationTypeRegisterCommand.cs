/*
 * Registers a serialization type for the content described by Argument.
 */
namespace QUASADEX.Commands.Content
{
	public class SerializationTypeRegisterCommand : QUASADEX.Commands.Content.ContentTypeRegisterCommandBase
	{
		public QUASADEX.Commands.Content.ContentTypeDescriptor Argument;

		public System.Type SerializationType;
	}
}
