/*
 * Appends bytes to the opened stream, XOR-encrypting them with the key stream K once SetSecurity
 * has been called. Opening seeks a seekable stream to its end. Positions cannot be passed to
 * UseStream because IsPositionAllowed is false.
 */
using QUASADEX.Serialization.Accessors;
using System.IO;
using QUASADEX.Exceptions;

using Security.Interfaces.Protection;

namespace QUASADEX.Serialization.Operations
{
    public class FileWriteOperation : IoOperation
    {
        public override bool IsPositionAllowed => false;

        public void WriteBytes(byte[] buffer, int offset, int length)
        {
            if (this.K != null)
            {
                var b = new byte[length];
                K.Read(b, 0, length);
                // Key bytes are consumed per byte written, so a reader must decrypt in the same
                // order with its key stream at the same offset.
                for (int ix = 0; ix < length; ix++) b[ix] ^= buffer[offset + ix];
                WriteRaw(b, 0, length);
            }
            else WriteRaw(buffer, offset, length);
        }

        public void WriteBytes(byte[] buffer)
        {
            WriteBytes(buffer, 0, buffer.Length);
        }

        public void WriteStream(Stream s)
        {
            // Copies the source in 16384-byte chunks until its Read returns 0, and each chunk goes
            // through encryption.
            byte[] tmp = new byte[16384];
            int count;
            do
            {
                count = s.Read(tmp, 0, tmp.Length);
                if (0 < count)
                {
                    WriteBytes(tmp, 0, count);
                }
            } while (0 < count);
        }

        public void SetSecurity(IKeyStreamFactory security)
        {
            if (security != null)
            {
                if (K != null) throw new System.InvalidOperationException("E2967-13: file operation security was already assigned.");
                var keystream = security.CreateKeyStream();
                keystream.Position = 0;
                // The IV is written while K is still null, so it lands in plain form ahead of all
                // encrypted data; only then is K assigned.
                WriteBytes(keystream.IV);
                K = keystream;
            }
        }

        protected override void OnStreamOpened()
        {
            if (S.CanSeek)
            {
                S.Position = S.Length;
            }
        }

        private void WriteRaw(byte[] buffer, int offset, int count)
        {
            // A zero count writes nothing; a negative count throws.
            if (count > 0)
            {
                try
                {
                    S.Write(buffer, offset, count);
                }
                catch (System.Exception ex)
                {
                    throw new System.ApplicationException("E3595-15: [" + this + "] stream write error.", ex);
                }
            }
            else if (count < 0)
            {
                throw new System.ArgumentException("E3595-16: [" + this + "] negative byte-count specified.");
            }
        }
    }
}
