/*
 * Serializes strings under SyntaxIdentifier.String, passing them straight to the writer and
 * reader.
 */
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;
using Common;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class StringSerializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => SyntaxIdentifier.String;

		public override void Write(object value, ISerializationWriter writer)
		{
			// The cast throws for a non-string value.
			writer.WriteString((string)value);
		}

		public override object Read(ISerializationReader reader)
		{
			return reader.ReadString();
		}
	}
}
