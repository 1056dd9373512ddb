using System.Collections.Generic;
using System;

namespace MIF.Serialization
{
    /// <summary>
    /// Each byte holds 7 bits of the map in bits 0-6; bit 7 marks that another byte follows, the
    /// layout MIReader.ReadBitmap reads.
    /// </summary>
    public class MIBitmap
    {
        public MIBitmap()
        {
            _bytes = new System.Collections.Generic.List<byte>();
        }

        public MIBitmap(List<byte> list)
        {
            _bytes = list;
        }

        public bool this[int index]
        {
            get => GetBit(index);
            set => SetBit(index, value);
        }

        public byte[] GetBytes() => _bytes.ToArray();

        /// <remarks>All of the logic here is open-coded to avoid reliance on a custom serializer.</remarks>
        private void SetBit(int index, bool value)
        {
            // Index 10 lies in byte 1, bit 3, since only 7 bits per byte carry data.
            var byteIndex = index / 7;
            var  bitIndex = index % 7;

            // first we need to make sure that the underlying array contains
            // enough bytes to house the extension and guarantee that it is
            // properly terminated.

            while (!(_bytes.Count > byteIndex))
            {
                // is there aboutto be a new byte associated and we have already something in the
                // set we have to set the terminator on the current edge

                if (0 < _bytes.Count)
                    _bytes[_bytes.Count-1] |= 0x80;

                // then we can update the byte width

                _bytes.Add(0);
            }

            // now that we have guaranteed that index is valid, we can update
            // the individual byte.

            if (value)
                _bytes[byteIndex] = (byte)(_bytes[byteIndex] | (1 << bitIndex));
            else
                _bytes[byteIndex] = (byte)(_bytes[byteIndex] & ~(1 << bitIndex));

        }

        /// <remarks>All of the logic here is open-coded to avoid reliance on a custom serializer.</remarks>
        private bool GetBit(int index)
        {
            bool rv;

            var byteIndex = index / 7;
            var bitIndex = index % 7;

            // Bits beyond the stored bytes read as false.

            if (byteIndex < _bytes.Count)
                rv = (_bytes[byteIndex] & (1 << bitIndex)) != 0;
            else
                rv=false;

            return rv;
        }

        private readonly List<byte> _bytes;
    }
}
