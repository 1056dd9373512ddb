/*
 * Content specifier holding raw bytes in Data, serialized as member 0x10. It can be built from a
 * byte array or from a stream.
 */
using System;
using System.IO;

namespace QUASADEX.Commands.Content.Specifiers
{
	[QUASADEX.Attributes.SerializationSyntaxAttribute((QUASADEX.Attributes.SyntaxIdentifier)0x9a)]
	public class BinaryContentSpecifier : QUASADEX.Commands.ContentSpecifier
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x10L)]
		public byte[] Data;

		public BinaryContentSpecifier()
		{
		}

		[Common.GeneratorIgnoreAttribute]
		public BinaryContentSpecifier(System.IO.Stream s, QUASADEX.ContentType ctype = null)
		{
			this.ContentType = ctype;
			// A MemoryStream is copied out whole by ToArray, whatever its position. Any other
			// stream is read from its current position to the end.
			System.IO.MemoryStream memoryStream = s as System.IO.MemoryStream;
			if (memoryStream != null)
			{
				this.Data = memoryStream.ToArray();
				return;
			}
			using (System.IO.Stream source = new System.IO.MemoryStream())
			{
				s.CopyTo(source);
				this.Data = (source as System.IO.MemoryStream).ToArray();
			}
		}

		public BinaryContentSpecifier(byte[] data, QUASADEX.ContentType ctype = null)
		{
			// The array is stored by reference, not copied.
			this.Data = data;
			this.ContentType = ctype;
		}
	}
}
