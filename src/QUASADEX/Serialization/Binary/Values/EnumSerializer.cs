/*
 * Writes an enum as its int value and on read rebuilds it with Enum.ToObject, using the enum type
 * given at construction.
 */
using System;
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class EnumSerializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => SyntaxIdentifier.Enumeration;

		private Type EnumerationType { get; }

		public EnumSerializer(Type type)
		{
			EnumerationType = type;
		}

		public override void Write(object value, ISerializationWriter writer)
		{
			// Unboxing to int only works for enums whose underlying type is int; byte- or
			// long-backed enums throw InvalidCastException.
			writer.WriteNumber((int) value);
		}

		public override object Read(ISerializationReader reader)
		{
			return Enum.ToObject(EnumerationType, reader.ReadNumber());
		}
	}

}
