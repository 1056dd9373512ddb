/*
 * Writes an int widened to long and on read narrows the long back, refusing values outside Int32
 * range.
 */
using System;
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class IntegerSerializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => SyntaxIdentifier.Integer;

		public override void Write(object value, ISerializationWriter writer)
		{
			// An exact type match, so a boxed long holding 5 is rejected even though it would fit.
			if (value.GetType() == typeof(System.Int32))
			{
				writer.WriteNumber((long)((int)value));
			}
			else throw new ArgumentException("E3566-07: integer serializer requires [int] argument.");
		}

		public override object Read(ISerializationReader reader)
		{
			long val = reader.ReadNumber();
			// Example: 3000000000 from the stream exceeds Int32.MaxValue and raises
			// ArgumentException instead of wrapping to a negative int.
			if (Int32.MinValue <= val && val <= Int32.MaxValue)
				return (int)val;
			else throw new ArgumentException("E3566-08: integer serializer overflow [int].");
		}
	}
}
