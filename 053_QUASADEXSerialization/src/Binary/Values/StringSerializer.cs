using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;
using Common;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class StringSerializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => Tokens._TT_STRING;

		public override void Write(object value, ISerializationWriter writer)
		{
			writer.WriteString((string)value);
		}

		public override object Read(ISerializationReader reader)
		{
			return reader.ReadString();
		}
	}
}
