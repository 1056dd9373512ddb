/*
 * Reads bytes from the opened stream and, when a key stream K is set, decrypts them by XOR with
 * the same number of key bytes. SetSecurity opens the key stream from an IV and moves it to the
 * given offset, and SkipBytes keeps the stream and key positions aligned.
 */
using QUASADEX.Serialization.Accessors;
using QUASADEX.Exceptions;

using Security.Interfaces.Protection;

namespace QUASADEX.Serialization.Operations
{
    public class FileReadOperation : IoOperation
    {
        /// <summary>
        /// Always false for a stream that cannot seek.
        /// </summary>
        public bool IsAtEndOfFile => S.CanSeek ? S.Position == S.Length : false;

        public byte[] ReadBytes(long length)
        {
            if (length == 0) return new byte[0];

            var b = new byte[length];
            int n = 0;
            while (n < length)
            {
                int c = S.Read(b, n, (int)length - n);
                // A stream that ends before length bytes yields null rather than a short array.
                if (c <= 0) return null;
                n += c;
            }

            if (this.K != null)
            {
                byte[] bout = new byte[length];
                K.Read(bout, 0, (int)length);
                for (int ix = 0; ix < length; ix++) bout[ix] ^= b[ix];
                return bout;
            }
            else return b;
        }

        public void SkipBytes(long length)
        {
            // When positioning is not allowed, the bytes are read and discarded, which also
            // advances the key stream.
            if (IsPositionAllowed)
            {
                S.Position += length;
                if (K != null) K.Position += length;
            }
            else ReadBytes(length);
        }

        public void SetSecurity(IKeyStreamFactory security, byte[] iv, long offset)
        {
            if (security != null)
            {
                K = security.OpenKeyStream(iv);
                if (K == null) throw new System.ArgumentException("E2967-14: file operation found no key to decrypt.");
                K.Position = offset;
            }
        }
    }
}
