/*
 * Stores a double as the eight raw bytes from BitConverter, so byte order follows machine
 * endianness; reading consumes exactly eight bytes.
 */
using System;
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class DoubleSerializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => SyntaxIdentifier.Double;

		public override object Read(ISerializationReader reader)
		{
			double value;
			byte[] buf = reader.ReadBuffer(8);
			value = BitConverter.ToDouble(buf, 0);
			return value;
		}

		public override void Write(object value, ISerializationWriter writer)
		{
			// Unboxing requires a boxed double; a boxed float or int throws InvalidCastException.
			double v = (double) value;
			writer.WriteBuffer(BitConverter.GetBytes(v));
		}
	}
}
