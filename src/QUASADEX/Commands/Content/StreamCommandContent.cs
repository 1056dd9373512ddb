/*
 * Command content holding bytes and a MIME type string, serialized as members 1 and 2.
 */
using System.IO;
using System.Text;

namespace QUASADEX.Commands.Content
{
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x1)]
	public class StreamCommandContent : QUASADEX.Commands.Content.CommandContent
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(1L)]
		public byte[] Content;

		[QUASADEX.Attributes.SerializationSyntaxAttribute(2L)]
		public string ContentType;

		public StreamCommandContent()
		{
		}

		/// <summary>
		/// Encodes the text as UTF-8 and marks it text/plain.
		/// </summary>
		public StreamCommandContent(string text)
		{
			this.Content = System.Text.Encoding.UTF8.GetBytes(text);
			this.ContentType = "text/plain";
		}

		/// <summary>
		/// Copies from the stream's current position to its end. The type defaults to
		/// application/octet-stream.
		/// </summary>
		public StreamCommandContent(System.IO.Stream s, string contenttype = "application/octet-stream")
		{
			System.IO.MemoryStream s2 = new System.IO.MemoryStream();
			s.CopyTo(s2);
			this.Content = s2.ToArray();
			this.ContentType = contenttype;
		}
	}
}
