/*
 * Turns an attachment description into the exact bytes that are signed or hashed: anchor key,
 * content key, content type and index. The Default form is a small binary record. Other methods
 * use a DER SEQUENCE that also binds the method number, the signer key identifier and the
 * signature time. Both forms require 32-byte keys and non-blank strings, and they trim and
 * lower-case the strings, so values that differ only in case or outer whitespace give the same
 * bytes. The attachment key is the ToSHA256 digest of the Default form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using DRATAVEL.Data;
using DRATAVEL.Exceptions;

using Common;

using Serialization.BER;

namespace DRATAVEL.Serialization
{
    public class AttachmentSerializer
    {
        public byte[] SerializeAttachmentToBeSigned( AttachmentToBeSigned atbs, SignatureMethod method = SignatureMethod.Default, DateTime signaturetime = default, string signerkeyid = null )
        {
            byte[] result;
            
            // Any method other than Default goes to the DER form, which accepts only P4689 and
            // throws for the rest.
            if( SignatureMethod.Default == method )
            {
                result = SerializeAttachmentTbsDefault( atbs );
            }  
            else
            {
                result = SerializeAttachmentTbsDer( atbs, method, signaturetime, signerkeyid );
            }
            
            return result;
        }


        /// <summary>
        /// Always hashes the Default form, so the key does not depend on signer, time or signature
        /// method.
        /// </summary>
        public byte[] ComputeAttachmentKey( AttachmentToBeSigned atbs )
        {
            return SerializeAttachmentTbsDefault( atbs ).ToSHA256();
        }


        public byte[] ComputeAttachmentKey( byte[] anchorkey, AttachParameters p )
        {
            return ComputeAttachmentKey( new AttachmentToBeSigned( anchorkey, p ) );
        }
 
                
        /// <summary>
        /// Static convenience form that builds the value from separate parts; for equal inputs it
        /// gives the same result as the instance overloads.
        /// </summary>
        public static byte[] ComputeAttachmentKey( byte[] anchorkey, byte[] contentkey, string contenttype, string index )
        {
            var atbs = new AttachmentToBeSigned();

            atbs.AnchorKey = anchorkey;
            atbs.ContentKey = contentkey;
            atbs.ContentType = contenttype;
            atbs.Index = index;

            return new AttachmentSerializer().ComputeAttachmentKey( atbs );
        }

        
        private byte[] SerializeAttachmentTbsDer( AttachmentToBeSigned atbs, SignatureMethod method, DateTime signaturetime, string keyid )
        {
            var nodes = new List<BERNode>();

            // Element order is part of the signed bytes: method, anchor key, content key, content
            // type, index, then the per-method fields; reordering them breaks verification of
            // existing signatures.
            nodes.Add( BERNode.CreateSignedInteger( ( int )method ) );
            nodes.Add( BERNode.CreateOctetString( ValidateKey( atbs.AnchorKey ) ) );
            nodes.Add( BERNode.CreateOctetString( ValidateKey( atbs.ContentKey ) ) );
            nodes.Add( BERNode.CreateUTF8String( ValidateString( atbs.ContentType, nameof( atbs.ContentType ) ) ) );
            nodes.Add( BERNode.CreateUTF8String( ValidateString( atbs.Index, nameof( atbs.Index ) ) ) );

            switch( method )
            {
            case SignatureMethod.P4689:
                // The key identifier is converted through Base32Encoding and stored as an octet
                // string.
                nodes.Add( BERNode.CreateOctetString( Base32Encoding.GetBytes( keyid ) ) );
                // Stored as GeneralizedTime, so the verifier must pass the same signature time.
                nodes.Add( BERNode.CreateGeneralizedTime( signaturetime ) );
                break;

            default:
                throw new NotSupportedException( "E4689-02: CUBE attachment signature method " + method.ToString() + " was not suppored." );
            }
            
            var seq = BERNode.CreateSequence( nodes.ToArray() );

            return seq.GetOuterBytes();
        }


        private byte[] SerializeAttachmentTbsDefault( AttachmentToBeSigned atbs )
        {           
            byte[] result;

            using( var bs = new MemoryStream() )
            {
                // Layout is a version byte of 1, the two 32-byte keys, then two strings that
                // BinaryWriter writes as length-prefixed UTF-8. For example, type "text/plain" and
                // index "a" add 11 and 2 bytes, for a total of 1+32+32+11+2 = 78 bytes.
                using( var writer = new BinaryWriter( bs ) )
                {
                    // format version

                    writer.Write( ( byte )1 );

                    // hashes

                    writer.Write( ValidateKey( atbs.AnchorKey ) );
                    // Keys are written raw, with no length prefix; this stays unambiguous only
                    // because ValidateKey fixes each key at 32 bytes.
                    writer.Write( ValidateKey( atbs.ContentKey ) );

                    // strings

                    writer.Write( ValidateString( atbs.ContentType, nameof( atbs.ContentType ) ) );
                    writer.Write( ValidateString( atbs.Index, nameof( atbs.Index ) ) );
                }

                // Read after the writer is disposed so its bytes are flushed; MemoryStream.ToArray
                // still works on a closed stream.
                result = bs.ToArray();
            }

            return result;
        }


        private byte[] ValidateKey( byte[] key )
        {
            if( null == key )
            {
                throw new DataElementRequiredException( "E4288-08: element key required." );
            }

            // 256 / 8 is 32, so a 20-byte digest, for example, is rejected as malformed, while a
            // null key is reported as required.
            if( 256 / 8 != key.Length )
            {
                throw new DataElementMalformedException( "E4288-07: element key 256-bit value required." );
            }

            return key;
        }


        private string ValidateString( string argument, string elementname )
        {
            if( string.IsNullOrWhiteSpace( argument ) )
            {
               throw new DataElementRequiredException( "E4288-06: CUBE data element " + elementname.Quote() + " required." );
            }

            // Normalization follows the blank check, so "  PDF " becomes "pdf" and the original
            // casing is not part of the signed bytes.
            var result = argument.Trim().ToLowerInvariant();

            return result;
        }
    }
}
