/*
 * Derives a fixed key and IV from a digest by hashing it with SHA-256 under two different labels,
 * and exposes the key through the StaticSymmetricKey base. The same digest always yields the same
 * key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Common;
using Security.Interfaces;


namespace Security.Methods.Symmetric
{



    public abstract class StaticSymmetricKey : ISymmetricKeyHandle
    {
        protected byte[] _keymat;

        /// <summary>
        /// Returns the stored array itself, not a copy, so changes made by a caller alter the key.
        /// </summary>
        public byte[] GetKey()
        {
            return _keymat;
        }
    }


    public class OriginalDigestSymmetricKey : StaticSymmetricKey, ISymmetricKeyStaticIV, ISymmetricKeyWithNoIVATAG
    {

        private readonly byte[] _d;
        private readonly byte[] _iv;


        public OriginalDigestSymmetricKey(byte[] d)
        {

            _d = d ?? throw new ArgumentNullException();

            _keymat = SymmetricKeyDerivation.DeriveKeyFromBytes(_d, "encryption");
            _iv = SymmetricKeyDerivation.DeriveKeyFromBytes(_d, "initialization");
        }



        public override string ToString()
            => this.GetType().Name + "(" + DigestFormatter.To7String(_d) + ")";



        /// <summary>
        /// The derived IV is a 32-byte SHA-256 output, so any request up to 32 bytes is served from
        /// its front: a 16-byte iv receives the first 16 bytes.
        /// </summary>
        public void GetIV(byte[] iv)
        {
            if (_iv.Length < iv.Length)
            {
                throw new ArgumentException("E2466-09: insufficient IV bytes.");
            }

            Array.Copy(_iv, 0, iv, 0, iv.Length);
        }
    }





    internal class SymmetricKeyDerivation
    {

        /// <summary>
        /// this is a fixed HVP for this.
        /// </summary>

        public const string Header = "-----V5G7X7ECYILPU3JQDJUDNP2NZCUCWSWV--";



        /// <summary>
        /// Hashes the UTF-8 bytes of Header, then the input bytes, then the tweak between double
        /// dashes, so different tweaks give unrelated outputs from the same input.
        /// </summary>
        public static byte[] DeriveKeyFromBytes(byte[] bytes, string tweak)
        {
            // surround this component with dashes.

            using var ms = new MemoryStream();

            ms.Write(Header.ToUTF8());
            ms.Write(bytes);
            ms.Write("--".ToUTF8());
            ms.Write(tweak.ToUTF8());
            ms.Write("--".ToUTF8());

            // ComputeHash reads from the current position, so the stream is rewound after writing.
            ms.Position = 0;

            return SHA256.Create().ComputeHash(ms);
        }



    }
}
