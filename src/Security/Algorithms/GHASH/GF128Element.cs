/*
 * Represents a 128-bit field element as two 64-bit words and provides the in-place addition and
 * multiplication that GHASHBase chains as accumulator.Add(block).Multiply(H). The constructor
 * reads up to 16 bytes most significant first, zero-padding short input, into _value1 (first eight
 * bytes) and _value0 (last eight). GetBytes writes the words back in the same order, so bytes
 * round-trip. Add and Multiply overwrite this element and return it, so every holder of the
 * reference sees the new value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using Security.Interfaces;


namespace Security.Algorithms.GHASH
{



    public class GF128Element
    {

        /// <summary>
        /// Low-order half: bytes 8 to 15 of the element's byte form, while _value1 holds bytes 0 to
        /// 7.
        /// </summary>
        internal UInt64 _value0;
        internal UInt64 _value1;



        public byte[] Value => GetBytes();

        /// <summary>
        /// Even indexes return _value0 and odd ones _value1; Multiply reads index 1 first, so bits
        /// are taken starting from byte 0.
        /// </summary>
        public UInt64 this[int index] => index % 2 == 0 ? _value0 : _value1;



        public GF128Element(byte[] buffer, int offset = 0, int count = 16)
        {
            // The enumerator yields exactly 16 bytes, padding with zeros past count, so the two
            // eight-byte reads below never run out; with count 0 the element is zero.
            var e = new ByteArrayEnumerator(buffer, offset, count, 16).GetBytes().GetEnumerator();

            _value1 = UInt64FromBytes(e);
            _value0 = UInt64FromBytes(e);
        }


        public GF128Element()
            : this(new byte[0], 0, 0)
        {
        }



        byte[] GetBytes()
        {
            var z = new byte[16];
            UInt64ToBytes(_value1, z, 0);
            UInt64ToBytes(_value0, z, 8);
            return z;
        }


        public override string ToString()
        {
            return $"GF128({GetBytes().ToHex()})";
        }



        /// <summary>
        /// Builds the value most significant byte first: bytes 01 02 … 08 give 0x0102030405060708.
        /// The result of MoveNext is not checked, relying on the enumerator yielding 16 bytes.
        /// </summary>
        static UInt64 UInt64FromBytes(IEnumerator<byte> bytes)
        {
            UInt64 r = 0;

            for (int n = 0; n < 8; n++)
            {
                bytes.MoveNext();
                byte b = bytes.Current;
                r = (r << 8) | (UInt64)b;
            }

            return r;
        }



        static void UInt64ToBytes(UInt64 v, byte[] buffer, int offset)
        {
            // Fills from the last byte backward, so the lowest byte of v lands at offset + 7 and
            // the value is stored big-endian.
            for (int i = 7; i >= 0; i--)
            {
                buffer[offset + i] = (byte)v;
                v >>= 8;
            }
        }





        public GF128Element Add(GF128Element e)
        {
            this._value0 ^= e._value0;
            this._value1 ^= e._value1;
            return this;
        }




        /// <summary>
        /// Multiplies this element by e by scanning e's bits from the top bit of its first byte
        /// downward; for each set bit the running shifted copy of this is XORed into Z, and after
        /// each bit that copy is shifted right one place across both words.
        /// </summary>
        public GF128Element Multiply(GF128Element e)
        {

            UInt64 H0 = this._value0;
            UInt64 H1 = this._value1;

            UInt64 Z0 = 0L;
            UInt64 Z1 = 0L;

            for (Int32 i = 1; i >= 0; i--)
            {
                UInt64 H = e[i];

                for (Int32 j = 63; j >= 0; j--)
                {
                    if ((H & (1UL << j)) != 0)
                    {
                        Z0 ^= H0;
                        Z1 ^= H1;
                    }

                    bool lsb = (H0 & 1UL) != 0;
                    // The low bit of the high word moves into the top of the low word, making the
                    // two shifts one 128-bit right shift.
                    UInt64 carry = (H1 & 1UL) << 63;
                    H1 >>= 1;
                    H0 = H0 >> 1 | carry;

                    // A bit shifted off the low end is folded back by XORing the reduction
                    // constant into the top byte of the high word, keeping the product within 128
                    // bits.
                    if (lsb)
                    {
                        H1 ^= 0xE100000000000000UL;
                    }
                }
            }

            this._value0 = Z0;
            this._value1 = Z1;
            return this;
        }




        
        class ByteArrayEnumerator
        {


            readonly byte[] _buffer;
            readonly int _offset;
            readonly int _count;
            readonly int _limit;

            public ByteArrayEnumerator(byte[] buffer, int offset, int count, int limit)
            {
                _buffer = buffer;
                _offset = offset;
                _count = count;
                _limit = limit;
            }


            public IEnumerable<byte> GetBytes()
            {
                var position = 0;

                // Yields exactly limit values lazily: buffer bytes while position is below count
                // and zeros after, so a count above limit is cut to limit.
                while (position < _limit)
                {
                    if (position < _count)
                    {
                        yield return _buffer[_offset + position++];
                    }
                    else
                    {
                        yield return 0;
                    }

                }
            }
        }



    }  // GF128Element

}
