/*
 * Registers a file name extension. The syntax reads the extension string, then WITH and a runtime
 * type reference for the handler.
 */
namespace QUASADEX.Commands.Content
{
	[Common.SyntaxSpecificationAttribute("\r\n        general-string . Extension = $ . \r\n        WITH RuntimeTypeReference . HandlerType = $ .\r\n    ")]
	public class FileNameExtensionRegisterCommand : QUASADEX.Commands.Content.ContentTypeRegisterCommandBase
	{
		public string Extension;

		public object HandlerType;
	}
}
