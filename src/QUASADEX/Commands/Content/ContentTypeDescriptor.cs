/*
 * Describes content by file name, MIME type, XML namespace and local name. The two-argument
 * constructor fills only the first two.
 */
namespace QUASADEX.Commands.Content
{
	public class ContentTypeDescriptor
	{
		public string FileName;

		public string MimeType;

		public string NamespaceURI;

		public string LocalName;

		public ContentTypeDescriptor()
		{
		}

		public ContentTypeDescriptor(string filename, string contenttype = null)
		{
			this.FileName = filename;
			this.MimeType = contenttype;
		}
	}
}
