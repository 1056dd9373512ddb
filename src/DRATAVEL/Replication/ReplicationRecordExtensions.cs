/*
 * Produces a one-line diagnostic text for a replication record. The line starts with the record's
 * kind, taken from its class name, upper-cased and padded to 24 columns. It continues with the
 * fields that identify that kind of record. Keys are shown through DigestFormatter.To20String and
 * times in the round-trip "O" format.
 */
using System;
using System.Text;
using Common;
using DRATAVEL.Replication.Data;

namespace DRATAVEL.Replication
{
    public static class ReplicationRecordExtensions
    {
        public static string ToDebugString( this ReplicationRecord record )
        {
            string recordkind;
            var result = new StringBuilder();

            // The type name without its ReplicationRecord suffix, upper-cased; for example,
            // AnchorReplicationRecord gives ANCHOR.
            recordkind = record.GetType().Name.TrimSuffix( nameof( ReplicationRecord ) ).ToUpper();

            // Left-aligns the kind in a 24-character field so the detail columns line up from one
            // line to the next.
            result.AppendFormat( "{0,-24}", recordkind );

            // The type tests run in order and the first match wins; a record of a type not listed,
            // such as BackupFileHeader or CertificateReplicationRecord, gets only its padded kind.
            if( record is ReplicationHeader header )
            {
                // Shows the RTS after which the frame starts, the storage key and the frame
                // content length.
                result.AppendFormat( "{0} {1} {2}", header.AfterRTS.ToString( "O" ), DigestFormatter.To20String( header.StorageKey ), header.FrameContentLength );
            }
            else if( record is ReplicationTrailer trailer )
            {
                result.AppendFormat( "{0}", trailer.LastRTS.ToString( "O" ) );
            }
            else if( record is AnchorReplicationRecord anchor )
            {
                result.AppendFormat( "{0}", DigestFormatter.To20String( anchor.AnchorKey ) );
            }
            else if( record is AttachmentReplicationRecord attachment )
            {
                result.AppendFormat( "{0} {1} {2}",
                        DigestFormatter.To20String( attachment.AnchorKey ),
                        DigestFormatter.To20String( attachment.ContentKey ),
                        attachment.ContentType );
            }
            else if( record is RetentionReplicationRecord retention )
            {
                // An unset EndTime, meaning default(DateTime), prints as an empty string rather
                // than a year-one date, which leaves a trailing space.
                result.AppendFormat( "{0} {1} {2} {3}",
                        DigestFormatter.To20String( retention.ItemKey ),
                        retention.ItemKind,
                        retention.StartTime.ToString( "O" ),
                        ( default( DateTime ) != retention.EndTime ? retention.EndTime.ToString( "O" ) : "" ) );
            }
            else if( record is AccessControlReplicationRecord access )
            {
                result.AppendFormat( "{0} {1}", access.UserName, access.Privilege );
            }
            else if( record is SignatureReplicationRecord signature )
            {
                result.AppendFormat( "{0} {1} {2}", signature.KeyIdentifier, signature.SignatureMethod, DigestFormatter.To20String( signature.CertificateContentKey ) );
            }
            else if( record is PolicyReplicationRecord policy )
            {
                result.AppendFormat( "{0} {1} {2}", DigestFormatter.To20String( policy.PolicyKey ), policy.PolicyOwner, policy.StorageGroup );
            }
            else if( record is ContentReplicationRecord contentrec )
            {
                // Shows only whether Content is present, never the bytes themselves.
                result.AppendFormat( "{0} {1} {2}",
                        DigestFormatter.To20String( contentrec.ContentKey ),
                        contentrec.ContentLength,
                        ( null == contentrec.Content ? "(no content)" : "(available)" ) );
            }
            else if( record is ContentStreamRecord stream )
            {
                result.AppendFormat( "{0} {1}", DigestFormatter.To20String( stream.ContentKey ), stream.ContentLength );
            }
            else if( record is ContentBindingRecord binding )
            {
                result.AppendFormat( "{0} {1}", binding.MachineName, binding.URI );
            }
            return result.ToString();
        }
    }
}
