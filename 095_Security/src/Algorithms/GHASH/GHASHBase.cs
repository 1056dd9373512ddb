using System;
using Common;
using Security.Interfaces;
using Security.Interfaces.Algorithms;


namespace Security.Algorithms.GHASH
{


    /// <summary>
    /// Running GHASH: each block is XORed into the accumulator and then multiplied by H.
    /// </summary>
    public abstract class GHASHBase
    {

        GF128Element _a;
        Int32 _blockcount;
        protected Int64 _contentlength;


        public abstract GF128Element H { get; }

        public GF128Element Accumulator => _a;
        public int BlockSize => 16;
        public int BlockCount => _blockcount;
        /// <summary>
        /// Counts real bytes, not padded blocks.
        /// </summary>
        public Int64 ContentLength => _contentlength;
        public byte[] Value => _a.Value;


        public void Write(byte[] data)
        {
            AccumulateDataSection(data, 0, data.Length);
            AccumulateContentLength(data.Length);
        }

        public void Write(byte[] data, int offset, int count)
        {
            AccumulateDataSection(data, offset, count);
            AccumulateContentLength(count);
        }


        public void Write(IGHASHChild other)
        {

            var c = ((GHASHBase)other) ?? throw new ArgumentNullException();

            AccumulateChild(c.Accumulator, c.BlockCount);
            _contentlength += c.ContentLength;
        }




        protected void Initialize()
        {
            _a = new GF128Element();  
        }


        protected void AccumulateDataSection(byte[] data, int offset, int count)
        {

            int o, n = count, z = this.BlockSize;

            // Whole 16-byte blocks first, then a last partial block padded with zeros.
            for (o = 0; (o + z) <= n; o += z)
            {
                Accumulate(new GF128Element(data, offset + o));
            }

            // Padding happens on every call, so the tag depends on how the data was split into
            // writes; ProtectStream and UnProtectStream feed chunks of different sizes.
            if (o < n)
            {
                Accumulate(new GF128Element(data, offset + o, n - o));
            }
        }



        /// <summary>
        /// accumulate data length.  this is the number of bytes protected,
        /// not necessarily the blocking, since during streaming there may
        /// be partial block processed.
        /// </summary>

        private void AccumulateContentLength(int length)
        {
            _contentlength += length;
        }



        /// <summary>
        /// accumulate a block into the GHASH buffer here.
        /// </summary>
        protected void Accumulate(GF128Element c)
        {
            _a.Add(c).Multiply(H);
            _blockcount++;
        }




        protected void AccumulateChild(GF128Element e, Int32 blocks)
        {
            // Throws always, so Write(IGHASHChild) cannot be used.
            throw new NotSupportedException();
        }






    }  // GHASHBase

}
