/*
 * Writes a long through WriteNumber and returns ReadNumber's long unchanged on read.
 */
using System;
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class Integer64Serializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => SyntaxIdentifier.Integer64;

		public override void Write(object value, ISerializationWriter writer)
		{
			// An exact type match: a boxed int is rejected rather than widened, and a null value
			// throws NullReferenceException on GetType.
			if (value.GetType() == typeof(System.Int64))
			{
				writer.WriteNumber((long)value);
			}
			else throw new ArgumentException("E3566-09: integer serializer requires [long] argument.");
		}

		public override object Read(ISerializationReader reader)
		{
			return reader.ReadNumber();
		}
	}
}
