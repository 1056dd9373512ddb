/*
 * Writes a Guid as its 16-byte array behind a length prefix and rebuilds it from that buffer; the
 * Guid constructor throws unless the buffer is exactly 16 bytes.
 */
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;
using Common;
using System;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class GuidSerializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => SyntaxIdentifier.Guid;

		public override void Write(object value, ISerializationWriter writer)
		{
			writer.WriteLengthBuffer(((Guid)value).ToByteArray());
		}

		public override object Read(ISerializationReader reader)
		{
			return new Guid(reader.ReadLengthBuffer());
		}
	}
}
