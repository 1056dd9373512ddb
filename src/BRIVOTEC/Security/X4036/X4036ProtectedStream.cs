/*
 * SUPPLIES KEYS AND PER-FRAME IVS FOR A PROTECTED STREAM OVER A FINISHED AUTHENTICATION CONTEXT.
 * EACH KEY IS DERIVED ON FIRST USE FROM THE SESSION SECRET USING A TWEAK STRING. THERE IS ONE
 * AES-CBC DATA KEY FOR BOTH DIRECTIONS, ONE IV MASK, AND ONE AES-ECB IV KEY PER DIRECTION. EACH IV
 * IS THE MASK MIXED WITH A FRAME COUNTER AND THEN ENCRYPTED, SO THE RECEIVER CAN RECOMPUTE EACH
 * EXPECTED IV AND REJECT FRAMES THAT ARRIVE OUT OF ORDER.
 */
namespace BRIVOTEC.Security.X4036 {
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using Common;
    using Abstract;

    class X4036ProtectedStream :
        ProtectedStream {
        private long _readsequence;
        private long _writesequence;
        private readonly Lazy<SymmetricAlgorithm> _ivgwrite;
        private readonly Lazy<SymmetricAlgorithm> _ivgread;
        private readonly Lazy<byte[]> _ivmask;

        protected IAuthenticationContext AC { get; }
        protected ISecurityProvider Security { get; }
        private byte[] IVMask => _ivmask.Value;
        private SymmetricAlgorithm IvgWrite => _ivgwrite.Value;
        private SymmetricAlgorithm IvgRead => _ivgread.Value;
        private bool IsInbound { get; }

        public X4036ProtectedStream(ISecurityProvider sp, IAuthenticationContext ac, bool inbound) {
            AC = ac;
            Security = sp;
            IsInbound = inbound;
            // AN INBOUND STREAM WRITES WITH THE _SERVER KEY AND READS WITH THE _CLIENT KEY. A PEER
            // CREATED WITH INBOUND FALSE DOES THE REVERSE, SO EACH SIDE'S WRITE KEY MATCHES THE
            // OTHER SIDE'S READ KEY.
            _ivgwrite = new Lazy<SymmetricAlgorithm>(() => CreateIVGenerationAlgorithm(inbound));
            _ivgread = new Lazy<SymmetricAlgorithm>(() => CreateIVGenerationAlgorithm(!inbound));
            _ivmask = new Lazy<byte[]>(() => DeriveSessionKey("_ivmask"));
        }

        private string GetTweakSuffix(bool inbound) => inbound ? "_server" : "_client";

        protected override SymmetricAlgorithm CreateProtectionAlgorithm() {
            var r = Aes.Create();
            r.Mode = CipherMode.CBC;
            r.Padding = PaddingMode.PKCS7;
            // AES ACCEPTS ONLY A 128-BIT BLOCK, SO THIS REQUIRES BLOCKBYTESIZE TO BE 16.
            r.BlockSize = 8 * BlockByteSize;
            r.Key = DeriveSessionKey("_data");
            return r;
        }

        private SymmetricAlgorithm CreateIVGenerationAlgorithm(bool inbound) {
            var r = Aes.Create();
            r.Mode = CipherMode.ECB;
            r.Padding = PaddingMode.None;
            r.BlockSize = 8 * BlockByteSize;
            r.Key = DeriveSessionKey("_ivgen" + GetTweakSuffix(inbound));
            return r;
        }

        private byte[] DeriveSessionKey(string tweak) {
            // THE TWEAK STRING IS UTF-8 ENCODED AND HASHED BEFORE IT IS MIXED WITH THE SESSION
            // SECRET.
            return AC.DeriveSessionKey(tweak.ToUTF8().ToSHA256()); 
        }

        protected override byte[] CreateNextIV() {
            var bs = IVPrepare(_writesequence);
            bs = IVEncrypt(bs, false);
            _writesequence++;
            return bs;
        }

        protected override byte[] ValidateIV(byte[] argument) {
            var bs = IVPrepare(_readsequence);
            bs = IVEncrypt(bs, true);
            // A LOST, REPEATED OR REORDERED FRAME FAILS HERE. THE READ COUNTER ADVANCES ONLY ON A
            // MATCH.
            if(argument.CompareS(bs) != 0) {
                throw new ApplicationException("E4056-21: protected stream frame sequence error.");
            }
            _readsequence++;
            return argument;
        }

        /// <summary>
        /// COPIES THE FIRST BLOCK OF THE MASK AND XORS THE COUNTER'S 8 BYTES, IN BITCONVERTER BYTE
        /// ORDER, INTO ITS START. FOR EXAMPLE, ON A LITTLE-ENDIAN MACHINE COUNTER 1 FLIPS ONLY THE
        /// LOWEST BIT OF BYTE 0.
        /// </summary>
        private byte[] IVPrepare(long sequence) {
            var r = new byte[BlockByteSize];
            Array.Copy(IVMask, r, r.Length);
            var sb = BitConverter.GetBytes(sequence);
            for(int i = 0; i < 8; i++) {
                r[i] = (byte)(r[i] ^ sb[i]);
            }
            return r;
        }

        private byte[] IVEncrypt(byte[] argument, bool reading) {
            byte[] rt;
            // A FRESH ENCRYPTOR IS CREATED AND DISPOSED FOR EACH IV. WITH NO PADDING, THE INPUT
            // MUST BE EXACTLY ONE BLOCK.
            using(var c = (reading ? IvgRead : IvgWrite).CreateEncryptor()) {
                rt = c.TransformFinalBlock(argument, 0, argument.Length);
            }
            return rt;
        }
    }
}
