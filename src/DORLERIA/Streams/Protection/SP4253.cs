/*
 * Encrypts or decrypts a stream with AES in CBC mode with PKCS7 padding, holding the plain content
 * in an in-memory buffer. An instance is used either for reading or for writing, never both. The
 * first Read decrypts the whole base stream, or just the configured range, into the buffer and
 * serves all reads from there. Writes only collect plain bytes, and their encrypted form is
 * written to the base stream on Dispose. Key and IV are both derived from the content key, so the
 * same key always gives the same IV.
 */
using System;
using System.IO;

using System.Security.Cryptography;

using Common;

using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Caching;
using DORLERIA.Streams.Data;

namespace DORLERIA.Streams.Protection 
{
    /// <summary>
    /// stream converter stream that performs content protection according
    /// to the content protection scheme SP4253.
    /// </summary>
    internal class SP4253 : ProtectStream 
    {
        /// <summary>
        /// the content protection parameters.
        /// </summary>
        protected ProtectionParameters Parameters { get; }

        /// <summary>
        /// the underlying stream ("source range").
        /// </summary>
        protected StreamRange Range { get; }

        /// <summary>
        /// creates a new protect stream instance.
        /// </summary>
        /// <param name="basestream">the underlying stream.</param>
        /// <param name="pp">the content protection parameters.</param>
        /// <param name="range">the underlying stream range.</param>
        public SP4253(
            Stream                          basestream,
            ProtectionParameters            pp,
            StreamRange                     range
            ) : base(basestream)
        {
            Parameters = pp;
            Range = range;

            Check(pp.ContentKey != null,
                "E4259-25: content-key required.");

            // A range is read by seeking to its offset, so it is only accepted over a seekable
            // base stream.
            Check(range == null ? true : BaseStream.CanSeek,
                "E4929-02: seekable stream required.");

            _buffer = CacheStreamManager.Instance.Allocate();

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only a stream that was written to is encrypted here; a stream that was read from or
            // never used writes nothing back.
            if (_state == StateCode.Writing)
            {
                SetState(StateCode.Flushing);
                Protect();
            }

            _buffer.Dispose();
        }

        private void Check(bool condition, string message)
        {
            if (!condition){
                throw new ApplicationException(message);
            }
        }

        enum StateCode {
            Initial,        // no data written / read yet
            Reading,        // data is being read
            Writing,        // data is being written
            Flushing,       // flushing buffered data
        }

        private StateCode _state;

        /// <summary>
        /// the local buffer holding the plain content.
        /// </summary>
        private readonly MemoryStream _buffer;

        private Aes CreateAes()
        {
            Aes a = Aes.Create();
            a.Mode = CipherMode.CBC;
            a.Padding = PaddingMode.PKCS7;

            return a;
        }

        private ICryptoTransform CreateEncryptTransform()
        {
            // If no content key is set, one is derived by hashing the buffered plain content and
            // stored back into the parameters; the buffer is rewound before hashing and again
            // afterwards for the copy in Protect.
            if (Parameters.ContentKey == null){
                // content key is computed from the content itself:
                _buffer.Position = 0;
                Parameters.ContentKey = _buffer.ToSHA256();
                _buffer.Position = 0;
            }

            Aes a = CreateAes();
            // BlockSize is given in bits, so shifting by 3 turns the 128-bit AES block into 16
            // bytes, the IV length.
            int blocksize = a.BlockSize >> 3;

            byte[] iv = DeriveInitVector(Parameters.ContentKey, blocksize);
            byte[] km = DeriveKeyMaterial(Parameters.ContentKey);
            ICryptoTransform ct = a.CreateEncryptor(km,iv);

            return ct;
        }

        private ICryptoTransform CreateDecryptTransform()
        {
            Check(Parameters.ContentKey != null
                , "E4259-19: content-key required.");

            Aes a = CreateAes();
            int blocksize = a.BlockSize >> 3;

            byte[] iv = DeriveInitVector(Parameters.ContentKey, a.BlockSize >> 3);
            byte[] km = DeriveKeyMaterial(Parameters.ContentKey);
            ICryptoTransform ct = a.CreateDecryptor(km,iv);

            return ct;
        }

        /// <summary>
        /// The IV is the first blocksize bytes of the hash of a fixed prefix joined with the Base32
        /// form of the content key; the key material uses a different prefix and the whole hash.
        /// </summary>
        private byte[] DeriveInitVector(byte[] contentKey, int blocksize)
            => ("--P4253-50--506B7A1D-9494-4E37-8F18-89D632D4C10D--"
            + contentKey.ToBase32())
            .ToSHA256().Extract(0,blocksize);

        private static byte[] DeriveKeyMaterial(byte[] contentkey)
            => ("--P4253-50--70CD50A1-1A98-4295-8425-EF965A6477EA--"
            + contentkey.ToBase32())
            .ToSHA256();

        #region State

        private void SetState(StateCode snew)
        {
            // Reading and Writing may only be entered from Initial, so switching between them
            // throws; Flushing has no check, and setting the current state again does nothing.
            if (_state != snew){
                switch (snew){
                case StateCode.Reading:
                    Check(_state == StateCode.Initial, $"E4254-10: cannot starting reading in {_state}.");
                    break;

                case StateCode.Writing:
                    Check(_state == StateCode.Initial, $"E4254-11: cannot starting writing in {_state}.");
                    break;
                }

                _state = snew;

                switch (_state){
                case StateCode.Reading:
                    // Entering Reading decrypts everything at once, so the first Read call bears
                    // the full decryption cost.
                    UnProtect();
                    break;

                case StateCode.Writing:
                    break;
                }
            }
        }

        #endregion

        #region UnProtect

        /// <summary>
        /// called by SetState() to prepare a .Read() stream.
        /// </summary>
        private void UnProtect()
        {
            using (ICryptoTransform te = CreateDecryptTransform())
            using (CryptoStream cs = new CryptoStream(_buffer,te,CryptoStreamMode.Write,leaveOpen:true)) 
            {
                if (Range != null){
                    BaseStream.Position = Range.Offset;
                    BaseStream.CopySection(cs,Range.Length);
                }
                else {
                    BaseStream.CopyTo(cs);
                }

                // Finishing the final block checks and strips the PKCS7 padding before the buffer
                // is rewound for reading.
                cs.FlushFinalBlock();
            }

            _buffer.Position = 0;
        }

        #endregion

        #region Protect

        /// <summary>
        /// called by .Dispose() to write the buffered content protected into the underlying stream.
        /// </summary>
        private void Protect()
        {
            _buffer.Position = 0;   // for the .CopyTo() below ....

            using (ICryptoTransform te = CreateEncryptTransform())
            using (CryptoStream cs = new CryptoStream(BaseStream,te,CryptoStreamMode.Write,leaveOpen:true)) 
            {
                // Disposing the crypto stream writes the last, padded block, so 20 plain bytes
                // become 32 encrypted bytes and 32 become 48; leaveOpen keeps the base stream
                // open.
                _buffer.CopyTo(cs);
            }
        }

        #endregion

        /// <summary>
        /// underlying stream "write".
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            SetState(StateCode.Writing);

            _buffer.Write(buffer,offset,count);
        }

        /// <summary>
        /// underlying stream "read".
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            SetState(StateCode.Reading);

            int res = _buffer.Read(buffer,offset,count);

            return res;
        }
    }
}
