/*
 * Supplies keys and frame IVs for a protected stream from session keys derived through the
 * authentication protocol. Each key comes from the protocol with the SHA-256 of a text tweak: one
 * AES-CBC data key, a mask, and one AES-ECB IV key per direction. Each IV is the mask with a frame
 * counter XORed into its first 8 bytes, encrypted with that direction's key. The reader recomputes
 * the expected IV and rejects any frame whose IV differs.
 */
using System;
using System.Security.Cryptography;

using Common;

using BRIVOTEC.Security.Abstract;

namespace BRIVOTEC.Security
{
    internal class S5196ProtectedStream : ProtectedStream
    {
        protected IAuthenticationProtocol AC { get; }
        private byte[] IVMask => _ivmask.Value;
        private SymmetricAlgorithm IvgWrite => _ivgwrite.Value;
        private SymmetricAlgorithm IvgRead => _ivgread.Value;
        private bool IsInbound { get; }

        public S5196ProtectedStream(IAuthenticationProtocol ac, bool inbound)
        {
            AC = ac;
            IsInbound = inbound;

            // Writing uses the suffix for this stream's own direction and reading uses the
            // opposite one, so an inbound stream's write key equals an outbound stream's read key
            // and the two ends agree.
            _ivgwrite = new Lazy<SymmetricAlgorithm>(() => CreateIVGenerationAlgorithm(inbound));
            _ivgread = new Lazy<SymmetricAlgorithm>(() => CreateIVGenerationAlgorithm(!inbound));
            _ivmask = new Lazy<byte[]>(() => DeriveSessionKey("_ivmask"));
        }

        private string GetTweakSuffix(bool inbound) => inbound ? "_server" : "_client";

        protected override SymmetricAlgorithm CreateProtectionAlgorithm()
        {
            var data = Aes.Create();

            data.Mode = CipherMode.CBC;
            data.Padding = PaddingMode.PKCS7;
            data.BlockSize = 8 * BlockByteSize;
            data.Key = DeriveSessionKey("_data");

            return data;
        }
        private SymmetricAlgorithm CreateIVGenerationAlgorithm(bool inbound)
        {
            var iv = Aes.Create();

            iv.Mode = CipherMode.ECB;
            iv.Padding = PaddingMode.None;
            iv.BlockSize = 8 * BlockByteSize;
            iv.Key = DeriveSessionKey("_ivgen" + GetTweakSuffix(inbound));

            return iv;
        }

        private byte[] DeriveSessionKey(string tweak)
        {
            var res = AC.DeriveSessionKey(Common.ByteArrayExtensions.ToSHA256(tweak.ToUTF8()));

            return res;
        }

        /// <summary>
        /// The counter advances after use, so the first frame uses sequence 0, for which the
        /// prepared block is the mask itself.
        /// </summary>
        protected override byte[] CreateNextIV()
        {
            var res = IVPrepare(_writesequence);

            res = IVEncrypt(res, false);
            _writesequence++;

            return res;
        }
        /// <summary>
        /// A mismatch throws without advancing the counter, so replayed, dropped or reordered
        /// frames are rejected.
        /// </summary>
        protected override byte[] ValidateIV(byte[] argument)
        {
            var res = IVPrepare(_readsequence);

            res = IVEncrypt(res, true);

            if (ByteArrayComparer.CompareS(argument, res) != 0)
                throw new ApplicationException("E4056-21: protected stream frame sequence error.");

            _readsequence++;

            return argument;
        }

        /// <summary>
        /// IVMask must hold at least BlockByteSize bytes, and BlockByteSize must be at least 8; the
        /// counter bytes are in BitConverter's machine order.
        /// </summary>
        private byte[] IVPrepare(long sequence)
        {
            var data = new byte[BlockByteSize];

            Array.Copy(IVMask, data, data.Length);

            var bseq = BitConverter.GetBytes(sequence);

            for (int lc = 0; lc < 8; lc++)
                data[lc] = (byte)(data[lc] ^ bseq[lc]);

            return data;
        }
        private byte[] IVEncrypt(byte[] argument, bool reading)
        {
            byte[] res;

            using (var encryptor = (reading ? IvgRead : IvgWrite).CreateEncryptor())
            {
                res = encryptor.TransformFinalBlock(argument, 0, argument.Length);
            }

            return res;
        }

        private Int64 _readsequence;
        private Int64 _writesequence;
        private readonly Lazy<SymmetricAlgorithm> _ivgwrite;
        private readonly Lazy<SymmetricAlgorithm> _ivgread;
        private readonly Lazy<byte[]> _ivmask;
    }
}
