/*
 * Signs and verifies attachments by encoding the to-be-signed data with AttachmentSerializer and
 * passing the bytes to an IAttachmentSigner. The signature time picks the encoding: a default
 * DateTime selects SignatureMethod.Default, and any other time selects P4689, whose encoding also
 * covers the key identifier and the time. ComputeSignature stores the method, user, key identifier
 * and time in its result, so that VerifySignature can rebuild identical bytes from the same
 * attachment.
 */
using System;
using System.Security.Cryptography;
using Common;
using DRATAVEL.Data;
using DRATAVEL.Serialization;
using Security.Context;

namespace DRATAVEL.Security
{
    public class AttachmentSignatureFormatter
    {
        public IAttachmentSigner Signer { get; }

        public SignatureMethod Method { get; set; }

        public DateTime SignatureTime { get; set; }


        public AttachmentSignatureFormatter( IAttachmentSigner signer )
        {
            this.Signer = signer ?? throw new ArgumentNullException( nameof( signer ));
        }


        /// <summary>
        /// Calls to Trace are removed at compile time unless VERBOSE is defined, so their arguments
        /// are not evaluated either.
        /// </summary>
        [ System.Diagnostics.Conditional( "VERBOSE" ) ]
        void Trace( bool condition, LogSeverity severity, string message, params object[] data )
        {
            if( condition )
            {
                Log.Create( severity ).WithHeader( message ).WithData( data ).Submit();
            }
        }


        public AttachmentSignature ComputeSignature( SignerReference sr, AttachmentToBeSigned p, DateTime signaturetime = default )
        {
            // Fails before any encoding or signing when the signer reference has no user name.
            var username = sr.UserName ?? throw new ArgumentNullException( nameof( sr.UserName ) );

            ( var tbs, var method ) = EncodeTBS( p, signaturetime, sr.KeyIdentifier );

            var result = new AttachmentSignature();

            result.Method = method;
            result.UserName = sr.UserName;
            result.KeyIdentifier = sr.KeyIdentifier;
            result.SignatureTime = signaturetime;

            // The signer picks its key from the key identifier, and VerifyData holds the signer's
            // raw output.
            result.VerifyData = Signer.Sign( sr.KeyIdentifier, tbs );

            return result;
        }


        public bool VerifySignature( AttachmentToBeSigned p, AttachmentSignature sig )
        {
            ( var tbs, var method ) = EncodeTBS( p, sig.SignatureTime, sig.KeyIdentifier );

            // Verification re-encodes with the stored time, so a signature made with a default
            // time is checked against the Default encoding and any other against P4689.
            var result = Signer.Verify( sig.KeyIdentifier, tbs, sig.VerifyData );

            return result;

        }

        ( byte[] encoded, SignatureMethod method ) EncodeTBS( AttachmentToBeSigned p, DateTime tsig, string keyid = null, SignatureMethod? mexpected = null )
        {
            // An explicit mexpected wins; otherwise only an unset time yields Default.
            var method = mexpected ?? ( default(DateTime) == tsig ? SignatureMethod.Default : SignatureMethod.P4689 );

            var result = new AttachmentSerializer().SerializeAttachmentToBeSigned( p, method, tsig, keyid );

            return ( result, method );
        }


        /// <summary>
        /// Overload that always uses the Default encoding and ignores time and key identifier.
        /// </summary>
        byte[] EncodeTBS( AttachmentToBeSigned p )
        {
            var result = new AttachmentSerializer().SerializeAttachmentToBeSigned( p, SignatureMethod.Default );

            return result;
        }
    }
}
