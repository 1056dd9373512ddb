/*
 * Encodes an int array as a count followed by one number per element and decodes it back to an int
 * array, rejecting out-of-range counts or elements.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class Int32ArraySerializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => SyntaxIdentifier.Int32Array;

		public override void Write(object value, ISerializationWriter writer)
		{
			if (value is Int32[] values)
			{
				// The count goes first so Read knows how many numbers follow; an empty array
				// writes just 0.
				writer.WriteNumber(values.Length);
				foreach (var x in values)
					writer.WriteNumber(x);
			}
			else throw new ArgumentException("E3566-13: integer array serializer expected [int] element-type.");
		}

		public override object Read(ISerializationReader reader)
		{
			long count = reader.ReadNumber();
			// Rejects a negative or oversized count before looping; a valid count of 3 then reads
			// exactly three numbers.
			if (count < 0 || count > Int32.MaxValue)
				throw new ArgumentException("E3566-14: integer array serializer length out of range.");
			var lst = new List<int>();
			long val;
			for (long i = 0; i < count; i++)
			{
				val = reader.ReadNumber();
				// ReadNumber yields a long, so each element is range-checked; 2147483648 would
				// throw instead of wrapping.
				if (Int32.MinValue <= val && val <= Int32.MaxValue)
					lst.Add((int)val);
				else throw new ArgumentException("E3566-04: integer serializer overflow [int].");
			}
			return lst.ToArray();
		}
	}
}
