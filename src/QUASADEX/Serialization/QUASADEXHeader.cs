using System;
using QUASADEX.Attributes;
using Security.Interfaces.Protection;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// A record header: 16 bytes holding varint fields, the last 2 of which are a checksum.
    /// </summary>
    public class QUASADEXHeader
    {
        public const int BlockSize = 16;

        internal object Origin { get; set; }
        public SyntaxIdentifier Kind { get; set; }

        /// <summary>
        /// The length of the content in bytes.
        /// </summary>
        public long ContentLength { get; set; }

        /// <summary>
        /// The length of the variable header extension, counted in blocks of BlockSize.
        /// </summary>
        public long HeaderLength { get; set; }

        /// <summary>
        /// The number of padding bytes that bring the content to a block boundary.
        /// </summary>
        public int PaddingLength { get { return Padding(ContentLength); } }
        /// <summary>
        /// Content padded to a 16-byte boundary, e.g. a length of 20 gives 12 padding bytes, 32 in
        /// total.
        /// </summary>
        public long PaddedContentLength => ContentLength + PaddingLength;

        /// <summary>
        /// The optional digest is written after content.
        /// </summary>
        public byte[] Digest { get; set; }

        /// <summary>
        /// It is permitted to create a header without a serialized content block.
        /// </summary>
        public bool HasContent { get; set; }

        /// <summary>
        /// Set when the header is followed by a variable header extension.
        /// </summary>
        public bool HasHeader { get; set; }

        public bool HasDigest { get; set; }

        public bool IncludeDigest { get; set; }

        public bool Compressed { get; set; }

        /// <summary>
        /// Factory to create security key streams used for encryption of this content.
        /// </summary>
        public IKeyStreamFactory Security { get; set; }

        /// <summary>
        /// This is set by the reader when decrypting.
        /// </summary>
        public byte[] IV { get; set; }

        /// <summary>
        /// While subscribing the record position (header position) is not yet known. This is
        /// set by the file reader or writer when reading or writing and informing the observer.
        /// </summary>
        public long? RecordPosition { get; set; }

        /// <summary>
        /// This is the last IO position of this header including the optional content.
        /// Returns NULL when header position is not yet set.
        /// </summary>
        public long? ContentLimit
        {
            get
            {
                long? position = ContentPosition;
                if (position == null)
                {
                    return null;
                }

                position += PaddedContentLength;
                // A digest, when present, takes 32 bytes after the padded content.
                long digest = HasDigest ? 32 : 0;
                position += digest;
                return position;
            }
        }

        public long? HeaderPosition { get; set; }

        /// <summary>
        /// The offset of the content from the record position.
        /// </summary>
        public long ContentOffset { get; set; }

        /// <summary>
        /// Get the position
        /// </summary>
        public long? ContentPosition
        {
            get
            {
                if (RecordPosition == null)
                {
                    return null;
                }
                return RecordPosition.Value + ContentOffset;
            }
        }


        internal int SetHeaderLength(long bytes)
        {
            int padding = Padding(bytes);
            // Counts in 16-byte blocks, e.g. 20 bytes pads by 12 to 32 and stores 2.
            HeaderLength = (bytes + padding) >> 4;
            return padding;
        }

        internal int Padding(long bytes)
        {
            // Only the low 4 bits matter, so casting to int does not change the result.
            int boundaryoffset = ((int)bytes) & (BlockSize - 1);
            if (boundaryoffset != 0)
            {
                boundaryoffset = BlockSize - boundaryoffset;
            }
            return boundaryoffset;
        }

        /// <summary>
        /// Use this method when reading a header.
        /// </summary>
        public void SetBitmap(long bitmap)
        {
            HasContent = (bitmap & 0x01L) != 0;
            HasHeader = (bitmap & 0x02L) != 0;
            HasDigest = (bitmap & 0x04L) != 0;
            Compressed = (bitmap & 0x08L) != 0;
        }

        /// <summary>
        /// Use this method when writing a header.
        /// </summary>
        public long GetBitmap()
        {
            // Writing recomputes the flags from the lengths, so flags set earlier by hand are
            // overwritten.
            HasContent = ContentLength > 0;
            HasHeader = HeaderLength > 0;
            HasDigest = IncludeDigest;
            long bitmap = (HasContent ? 0x01L : 0x00L)
                          | (HasHeader ? 0x02L : 0x00L)
                          | (HasDigest ? 0x04L : 0x00L)
                          | (Compressed ? 0x08L : 0x00L);
            return bitmap;
        }

        public static short CalculateHeaderChecksum(byte[] buffer)
        {
            int ck_a = 0;
            int ck_b = 0;
            // Fletcher-style sum over bytes 0 to 13; bytes 14 and 15 hold the checksum itself.
            for (int i = 0; i <= 14 - 1; i++)
            {
                ck_a = (ck_a + buffer[i]) & 0xFF;
                ck_b = (ck_b + ck_a) & 0xFF;
            }
            return (short)(ck_b << 8 | ck_a);
        }
        public static void SetHeaderChecksum(byte[] buffer)
        {
            var checksum14 = BitConverter.GetBytes(CalculateHeaderChecksum(buffer));
            // BitConverter uses machine byte order, which is the same order VerifyHeaderChecksum
            // reads with.
            Array.Copy(checksum14, 0, buffer, 14, 2);
        }

        public static bool VerifyHeaderChecksum(byte[] buffer)
        {
            var read = BitConverter.ToInt16(buffer, 14);
            var calc = CalculateHeaderChecksum(buffer);
            return read == calc;
        }

    }
}
