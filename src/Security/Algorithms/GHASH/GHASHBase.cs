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
        byte[] _pending = new byte[16];
        int _pendingcount;
        protected Int64 _contentlength;


        public abstract GF128Element H { get; }

        public GF128Element Accumulator { get { FlushPending(); return _a; } }
        public int BlockSize => 16;
        public int BlockCount => _blockcount;
        /// <summary>
        /// Counts real bytes, not padded blocks.
        /// </summary>
        public Int64 ContentLength => _contentlength;
        public byte[] Value { get { FlushPending(); return _a.Value; } }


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
            _pendingcount = 0;
        }


        protected void AccumulateDataSection(byte[] data, int offset, int count)
        {

            int o = 0, n = count, z = this.BlockSize;

            // Top up a partial block left by an earlier call, then whole 16-byte blocks.
            if (_pendingcount > 0)
            {
                int k = Math.Min(z - _pendingcount, n);
                Buffer.BlockCopy(data, offset, _pending, _pendingcount, k);
                _pendingcount += k;
                o = k;
                if (_pendingcount == z)
                {
                    _pendingcount = 0;
                    AccumulateBlock(new GF128Element((byte[])_pending.Clone(), 0));
                }
            }

            for (; (o + z) <= n; o += z)
            {
                AccumulateBlock(new GF128Element(data, offset + o));
            }

            // A trailing partial block is kept until more data arrives or the hash is read,
            // and only then padded with zeros, so the result does not depend on write sizes.
            if (o < n)
            {
                Buffer.BlockCopy(data, offset + o, _pending, 0, n - o);
                _pendingcount = n - o;
            }
        }

        protected void FlushPending()
        {
            if (_pendingcount > 0)
            {
                int k = _pendingcount;
                _pendingcount = 0;
                AccumulateBlock(new GF128Element((byte[])_pending.Clone(), 0, k));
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
            FlushPending();
            AccumulateBlock(c);
        }

        private void AccumulateBlock(GF128Element c)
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
