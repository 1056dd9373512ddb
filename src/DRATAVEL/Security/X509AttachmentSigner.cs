/*
 * Signs and verifies byte arrays with the key of one X.509 certificate, choosing RSA or ECDSA from
 * the certificate's public key algorithm identifier. Both paths hash with SHA-256, and RSA uses
 * PKCS#1 v1.5 padding. The keyid argument of Sign and Verify is not consulted, so the certificate
 * alone decides the key. Any other algorithm raises NotSupportedException.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Serialization.BER;

namespace DRATAVEL.Security
{
    public class X509AttachmentSigner : IAttachmentSigner
    {
        public X509Certificate2 Certificate { get; }


        public X509AttachmentSigner( X509Certificate2 c )
        {
            Certificate = c;
        }


        /// <summary>
        /// Subclasses can override this to supply the RSA private key another way; the default
        /// throws when the certificate has no accessible RSA private key instead of returning null.
        /// </summary>
        protected virtual RSA GetRSAPrivateKeyOverride()
        {
            var result = Certificate.GetRSAPrivateKey();

            if( null == result )
            {
                throw new ApplicationException( "E5110-05: certificate " + Certificate.Subject.Quote() + " private key unavailable." );
            }

            return result;
        }
        
        public byte[] Sign( string keyid, byte[] tobesigned )
        {
            var result = default(byte[]);
            // GetKeyAlgorithm returns a dotted OID string, which is parsed here so it can be
            // compared with the two static identifiers.
            var alg = ObjectIdentifier.Parse( Certificate.GetKeyAlgorithm() );

            if( alg == idRSA )
            {
                // Only this RSA path goes through the overridable hook, and the key is disposed
                // after signing.
                using( var key = GetRSAPrivateKeyOverride() )
                {
                    result = key.SignData( tobesigned, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1 );
                }
            }
            else if( alg == idEC )
            {
                // ECDsa.SignData returns the fixed-size IEEE P1363 signature format by default.
                using( var key = Certificate.GetECDsaPrivateKey() )
                {
                    result = key.SignData( tobesigned, HashAlgorithmName.SHA256 );
                }
            }
            else
            {
                throw new NotSupportedException( "E4931-06: certificate algorithm " + alg + " was not supported for attachment signing." );
            }

            return result;
        }

        /// <summary>
        /// Static fields, initialized before their first use in Sign or Verify.
        /// </summary>
        private static readonly ObjectIdentifier idRSA = ObjectIdentifier.Parse( "1.2.840.113549.1.1.1" );
        private static readonly ObjectIdentifier idEC = ObjectIdentifier.Parse( "1.2.840.10045.2.1" );


        public bool Verify( string keyid, byte[] tobesigned, byte[] verifydata )
        {
            bool result;
            // Uses only the certificate's public key, and returns false for a signature that does
            // not match rather than throwing.
            ObjectIdentifier alg = ObjectIdentifier.Parse( Certificate.GetKeyAlgorithm() );

            if( alg == idRSA )
            {
                using( var key = Certificate.GetRSAPublicKey() )
                {
                    result = key.VerifyData( tobesigned, verifydata, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1 );
                }
            }
            else if( alg == idEC )
            {
                using( var key = Certificate.GetECDsaPublicKey() )
                {
                    result = key.VerifyData( tobesigned, verifydata, HashAlgorithmName.SHA256 );
                }
            }
            else
            {
                throw new NotSupportedException( "E4931-07: certificate algorithm " + alg + " was not supported for attachment signing." );
            }
            return result;
        }
    }
}
