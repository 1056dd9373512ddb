/*
 * Writes a decimal as the four ints from Decimal.GetBits and rebuilds it from four numbers read in
 * the same order.
 */
using System;
using QUASADEX.Attributes;
using QUASADEX.RuntimeTypes;
using QUASADEX.Serialization.Binary;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization.Binary.Values
{
    class DecimalSerializer : ValueSerializer
    {
        public override SyntaxIdentifier ID => SyntaxIdentifier.Decimal;

        public override void Write(object value, ISerializationWriter writer)
        {
            if (value is decimal d)
            {
                // Example: 1.5m gives {15, 0, 0, 65536}, where 65536 encodes scale 1. A negative
                // value sets the sign bit, so the last int is negative, and the int cast on read
                // restores it.
                var ints = Decimal.GetBits(d);

                foreach (var x in ints)
                {
                    writer.WriteNumber(x);
                }
            }
            else throw new ArgumentException("E3566-07: decimal serializer requires [decimal] argument.");
        }

        public override object Read(ISerializationReader reader)
        {
            var ints = new int[4];
            for (int i = 0; i < ints.Length; i++)
            {
                ints[i] = (int)reader.ReadNumber();
            }

            var d = new Decimal(ints);

            return d;
        }
    }
}
