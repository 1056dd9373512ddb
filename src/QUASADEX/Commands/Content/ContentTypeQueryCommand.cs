/*
 * Content type query whose single Argument holds either a descriptor or a ContentType, depending
 * on the constructor used. The string constructor wraps the file name and the optional MIME type
 * in a new descriptor.
 */
namespace QUASADEX.Commands.Content
{
	public class ContentTypeQueryCommand : QUASADEX.Commands.Content.ContentTypeCommand, QUASADEX.Interfaces.ICommandWithNoCapture
	{
		public object Argument;

		public ContentTypeQueryCommand()
		{
		}

		public ContentTypeQueryCommand(QUASADEX.Commands.Content.ContentTypeDescriptor desc)
		{
			this.Argument = desc;
		}

		public ContentTypeQueryCommand(string filename, string contenttype = null) : this(new QUASADEX.Commands.Content.ContentTypeDescriptor(filename, contenttype))
		{
		}

		public ContentTypeQueryCommand(QUASADEX.ContentType type)
		{
			this.Argument = type;
		}
	}
}
