/*
 * Translate request whose Argument is a descriptor built from a file name and content type. The
 * parameterless constructor leaves it null.
 */
namespace QUASADEX.Commands.Content
{
	public class ContentTypeTranslateCommand : QUASADEX.Commands.Content.ContentCommand
	{
		public object Argument;

		public ContentTypeTranslateCommand()
		{
		}

		public ContentTypeTranslateCommand(string filename, string contenttype)
		{
			this.Argument = new QUASADEX.Commands.Content.ContentTypeDescriptor(filename, contenttype);
		}
	}
}
