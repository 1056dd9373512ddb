using System;

namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// <b>Foundation class for a consensus key representation.</b>
    /// <para/>
    /// Implementations of this abstract class will be used as the concrete
    /// representation of the CUBE digest.
    /// </summary>
    public abstract class ConsensusKey
    {
        /// <summary>
        /// Built on first use of Bits and cached, so Bytes should not change after that.
        /// </summary>
        private readonly System.Lazy<Int32[]> _bits;

        protected ConsensusKey()
        {
            _bits = new Lazy<Int32[]>(GetBits);
        }

        public abstract String SKey
        {
            get;
        }

        public abstract Byte[] Bytes
        {
            get;
        }

        /// <summary>
        /// Bits, normalized to { 1, -1 } representation.
        /// </summary>
        public Int32[] Bits
        {
            get { return _bits.Value; }
        }

        /// <summary>
        /// Returns the default textual representation 
        /// </summary>
        public override String ToString()
        {
            // Falls back to the 20-character digest text when SKey is null.
            return SKey ?? Common.DigestFormatter.To20String(Bytes);
        }
        public string To7String() => Common.DigestFormatter.To7String(Bytes);
        public string To20String() => Common.DigestFormatter.To20String(Bytes);

        private Int32[] GetBits()
        {
            Int32[] bits;
            Byte[] value = Bytes;
            bits = new Int32[8 * value.Length];
            for (int j = 0; j < value.Length; j++)
            {
                int val = value[j];

                for (int i = 0; i < 8; i++)
                {
                    // Least significant bit first: byte 0x05 gives +1, -1, +1, -1, -1, -1, -1, -1,
                    // so a 32-byte key yields 256 entries.
                    bits[8 * j + i] = ((val & (1 << i)) != 0) ? +1 : -1;
                }
            }
            return bits;
        }

    } // end of class ConsensusKey
} // end of namespace BRIVOTEC.Consensus.Data
