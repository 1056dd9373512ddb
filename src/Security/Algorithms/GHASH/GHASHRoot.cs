/*
 * Computes a GHASH authentication tag. Authenticated data is absorbed and padded first, and
 * content goes in through the inherited members. ComputeTag then folds in a final block holding
 * both bit lengths and returns the accumulator, XORed with ktag when one is given.
 */
using System;
using System.Linq;
using Common;
using Security.Interfaces.Algorithms;

namespace Security.Algorithms.GHASH
{
    public class GHASHRoot : GHASHBase, IGHASH
    {
        private readonly GF128Element _h;
        private long _authdatalength;

        public override GF128Element H
        {
            get { return _h; }
        }

        public GHASHRoot(byte[] h)
        {
            _h = new GF128Element(h, 0, 16);

            Initialize();
        }

        public IGHASHChild CreateChild()
        {
            var child = new GHASHChild(this);

            return child;
        }
        
        public void WriteAuthenticationData(byte[] data)
        {
            data = data ?? new byte[0];

            AccumulateDataSection(data, 0, data.Length);
            // Authenticated data is padded on its own, apart from the content that follows.
            FlushPending();

            _authdatalength = data.Length;
        }

        public byte[] ComputeTag(byte[] ktag)
        {
            byte[] context = new byte[BlockSize];
            
            // Bytes 0–7 hold the authenticated-data bit length and bytes 8–15 the content bit
            // length, each reversed from BitConverter order. For example, 20 data bytes give 160
            // bits, which is 0xA0 in byte 7.
            Array.Copy(BitConverter.GetBytes(_authdatalength * 8L).Reverse().ToArray(), 0, context, 0, 8);
            Array.Copy(BitConverter.GetBytes(ContentLength * 8L).Reverse().ToArray(), 0, context, 8, 8);

            Accumulate(new GF128Element(context, 0, 16));

            // The clone means the XOR with ktag does not write into the array Value returns.
            byte[] result = (byte[])Accumulator.Value.Clone();

            if (ktag != null)
            {
                result.Xor(ktag);
            }

            return result;
        }

    }
}
