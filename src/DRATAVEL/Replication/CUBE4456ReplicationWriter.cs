/*
 * Writes a stream of replication records into a database through stored procedures, using one
 * database context for each Write call. Write picks a private writer by each record's runtime
 * type, and each writer fills and runs one procedure. An anchor record starts a new State, and the
 * attachment, access-control, signature and policy writers receive that State. WriteAttachment
 * stores the attachment key it computes in the State, and the access-control and signature records
 * that follow are keyed by it, so records must arrive grouped as an anchor, then an attachment,
 * then that attachment's dependents. Signatures get their certificate from CertificateCache, and
 * content records either send their bytes to the database or pass them to ContentToCache.
 */
using System;
using System.Data;

using Common;
using Common.Data;

using DRATAVEL;
using DRATAVEL.Data;
using DRATAVEL.Exceptions;
using DRATAVEL.Replication.Data;
using DRATAVEL.Security;
using DRATAVEL.Serialization;
using DRATAVEL.SQL.Abstract;

using global::Security.Context;

namespace DRATAVEL.Replication
{
    public class CUBE4456ReplicationWriter : DatabaseAccessorBase, IReplicationWriter
    {
        /// <summary>
        /// Must be set before any signature record is written; WriteCertificate checks for it and
        /// asks it for the signer's certificate.
        /// </summary>
        public IRepositoryCertificateCache CertificateCache { get; set; }
        /// <summary>
        /// Takes content bytes and returns the key they were stored under. WriteContent needs it
        /// only for a record whose ContentIncluded flag is clear but which still carries bytes, and
        /// it compares the returned key with the record's ContentKey.
        /// </summary>
        public Func<Byte[], Byte[]> ContentToCache { get; set; }

        private Func<IDbConnection> ConnectionFactory { get; }

        public CUBE4456ReplicationWriter(Func<IDbConnection> factory) : base(factory)
        {
        }

        /// <summary>
        /// Evaluated on every read, so turning tracing on or off for this type takes effect on the
        /// next record.
        /// </summary>
        protected Boolean Verbose => ClassTrace.IsTraceEnabled(this.GetType());

        public void Write(ReplicationWriteParameters p)
        {
            // Stays null until the first anchor record. An attachment, access-control or signature
            // record that comes before any anchor fails when its State is used.
            var state = default(State);

            // One context serves every record in the batch. A record that throws ends the loop, so
            // later records in p.Records are not written.
            using (var db = this.OpenDatabase())
            {
                foreach (var r in p.Records)
                {
                    Trace(Verbose, $"M4708-03: writing record {r.ToDebugString()} ...", ObjectDebugFormatter.ToDebugString((object)r));

                    switch (r)
                    {
                        case AnchorReplicationRecord anchor:

                            WriteAnchor(db, anchor);
                            // Each anchor replaces the State. An access-control or signature
                            // record that follows a new anchor before any attachment therefore
                            // gets a null AttachmentKey.
                            state = new State(anchor);
                            break;

                        case RetentionReplicationRecord retention:

                            WriteRetention(db, retention);
                            break;


                        case AttachmentReplicationRecord attachment:

                            WriteAttachment(db, state, attachment);
                            break;

                        case AccessControlReplicationRecord accesscontrol:

                            WriteAccessControl(db, state, accesscontrol);
                            break;

                        case ContentReplicationRecord content:

                            WriteContent(db, content);
                            break;

                        case SignatureReplicationRecord signature:

                            WriteSignature(db, state, signature);
                            break;

                        case PolicyReplicationRecord policy:

                            WritePolicy(db, state, policy);
                            break;

                        default:

                            // An unrecognised record type is reported and skipped, and the rest of
                            // the batch is still written.
                            Warning(true, $"W4460-05: CUBE replication record [{r}] was not used.");
                            break;
                    }
                }
            }
        }

        private void WriteAnchor(DbCommandContext db, AnchorReplicationRecord anchor)
        {
            db.PrepareProcedure("CUBE_P_RW_Anchor");

            db.AddParameter("AnchorKey", anchor.AnchorKey);
            // The key is sent twice, as raw bytes and in its To20String form.
            db.AddParameter("AnchorKey20", anchor.AnchorKey.To20String());
            db.AddDateTimeParameter("Timestamp", anchor.RTS);

            this.TraceSQL(db, $"M4460-06: CUBE replication [CUBE_P_RW_Anchor]:");

            db.Command.ExecuteNonQuery();
        }

        private void WriteAttachment(DbCommandContext db, State state, AttachmentReplicationRecord attachment)
        {
            // The attachment key is computed locally from the record's anchor key, content key,
            // content type and content index. The record does not supply it.
            var attachmentkey = new AttachmentSerializer().ComputeAttachmentKey(new AttachmentToBeSigned(attachment.AnchorKey, attachment.ContentKey, attachment.ContentType, attachment.ContentIndex));

            db.PrepareProcedure("CUBE_P_RW_Attachment");

            db.AddParameter("AnchorKey", attachment.AnchorKey);
            db.AddParameter("AnchorKey20", attachment.AnchorKey.To20String());
            db.AddParameter("AttachmentKey", attachmentkey);
            db.AddParameter("AttachmentKey20", attachmentkey.To20String());
            db.AddParameter("ContentKey", attachment.ContentKey);
            db.AddParameter("ContentKey20", attachment.ContentKey.To20String());
            db.AddParameter("ContentType", attachment.ContentType);
            db.AddParameter("ContentIndex", attachment.ContentIndex);
            db.AddDateTimeParameter("InsertTime", attachment.InsertTime);
            db.AddDateTimeParameter("UpdateTime", attachment.UpdateTime);
            db.AddDateTimeParameter("DeleteTime", attachment.DeleteTime);
            db.AddParameter("Content", attachment.Content);

            this.TraceSQL(db, $"M4460-08: CUBE replication [CUBE_P_RW_Attachment]:");

            // The procedure must return a non-null integer. A null or DBNull result, or any other
            // type, makes this cast throw and stops the batch.
            var a = (Int32)db.Command.ExecuteScalar();

            // Kept in the State so the records that follow this attachment can refer to it.
            state.SetAttachmentID(a);
            state.SetAttachmentKey(attachmentkey);
        }

        private void WriteAccessControl(DbCommandContext db, State state, AccessControlReplicationRecord accesscontrol)
        {
            db.PrepareProcedure("CUBE_P_RW_AccessControl");

            // Uses the key of the most recent attachment written under the current anchor.
            db.AddParameter("AttachmentKey", state.AttachmentKey);
            db.AddParameter("UserName", accesscontrol.UserName);
            db.AddDateTimeParameter("CreatedTime", accesscontrol.CreatedTime);
            db.AddParameter("Privilege", accesscontrol.Privilege);

            this.TraceSQL(db, $"M4460-09: CUBE replication [CUBE_P_RW_AccessControl]:");

            db.Command.ExecuteNonQuery();
        }

        private void WritePolicy(DbCommandContext db, State state, PolicyReplicationRecord policy)
        {
            db.PrepareProcedure("CUBE_P_RW_Policy");

            db.AddParameter("PolicyKey", policy.PolicyKey);
            db.AddParameter("PolicyOwner", policy.PolicyOwner);
            db.AddParameter("StorageGroup", policy.StorageGroup);
            db.AddDateTimeParameter("CreatedTime", policy.CreatedTime);
            db.AddDateTimeParameter("LastCollected", policy.LastCollected);
            db.AddParameter("BSUsed", policy.BSUsed);
            db.AddParameter("BSPurchased", policy.BSPurchased);

            this.TraceSQL(db, $"M4460-10: CUBE replication [CUBE_P_RW_Policy]:");

            db.Command.ExecuteNonQuery();
        }

        private void WriteSignature(DbCommandContext db, State state, SignatureReplicationRecord signature)
        {
            // Holds any failure so the trace in the finally block can report it. The bare throw
            // rethrows the exception with its stack trace intact.
            var x = default(Exception);

            // Runs before the try block, so a failure while resolving the certificate is not
            // reported by the signature trace.
            var s = WriteCertificate(db, signature.CertificateContentKey);

            try
            {
                db.PrepareProcedure("CUBE_P_RW_Signature");

                db.AddParameter("AttachmentKey", state.AttachmentKey);
                db.AddDateTimeParameter("AttachTime", signature.AttachTime);
                db.AddDateTimeParameter("SignatureTime", signature.SignatureTime);
                db.AddParameter("SignatureMethod", signature.SignatureMethod);
                db.AddParameter("SignatureData", signature.SignatureData);
                db.AddParameter("KeyIdentifier", signature.KeyIdentifier);
                db.AddParameter("AlgorithmOID", signature.AlgorithmOID);
                db.AddParameter("PublicKeyInfo", signature.PublicKeyInfo);
                db.AddParameter("KeyBitSize", signature.KeyBitSize);
                // The ID comes from the status that CertificateRegister returns, so the signature
                // row points to the registered certificate.
                db.AddParameter("CertificateID", s.CertificateID);

                db.Command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                x = e;
                throw;
            }
            finally
            {
                this.TraceSQL(db, $"M4460-11: CUBE replication [CUBE_P_RW_Signature]:", x);
            }
        }

        private CertificateStatus WriteCertificate(DbCommandContext db, Byte[] contentkey)
        {
            // A signature record cannot be written without a certificate cache.
            Check(this.CertificateCache != null, $"E4727-08: certificate cache required.");

            // The lambda reads the certificate from its stored content through the same database
            // context. The cache calls it when it does not already hold the certificate for this
            // key.
            var s = this.CertificateCache.LookupContext(contentkey, () => ReadCertificate(db, contentkey));

            // A null result means neither the cache nor the loader produced a certificate for this
            // content key.
            Check(s != null, $"E5206-06: certificate {contentkey.ToHex()} was not found.");

            // Takes the certificate's parameters and registers them, and the returned status is
            // what the signature uses.
            var p = Converters.CertificateConverter.GetCertificateParameters(s);
            var t = CertificateRegister(p);

            return t;
        }

        private System.Security.Cryptography.X509Certificates.X509Certificate2 ReadCertificate(DbCommandContext db, Byte[] contentkey)
        {
            var cr = ReadContentRecord(db, contentkey);

            // A content record whose bytes are absent cannot become a certificate, so this throws
            // instead of building an empty one.
            if (cr.Content == null)
            {
                throw new ContentUnavailableException($"E4708-10: certificate content unavailable.");
            }

            // The stored bytes are parsed directly as an X.509 certificate.
            var x5092 = new System.Security.Cryptography.X509Certificates.X509Certificate2(cr.Content);

            return x5092;
        }

        private void WriteRetention(DbCommandContext db, RetentionReplicationRecord retention)
        {
            db.PrepareProcedure("CUBE_P_RW_Retention");

            // Retention rows are keyed by policy, item kind and item key. They do not use the
            // State, so they may come anywhere in the batch.
            db.AddDateTimeParameter("StartTime", retention.StartTime);
            db.AddDateTimeParameter("EndTime", retention.EndTime);
            db.AddParameter("ItemKind", retention.ItemKind);
            db.AddParameter("PolicyKey", retention.PolicyKey);
            db.AddParameter("ItemKey", retention.ItemKey);

            TraceSQL(db, "U4710-01: CUBE replication [CUBE_P_RW_Retention]:");

            db.Command.ExecuteNonQuery();
        }

        private void WriteContent(DbCommandContext db, ContentReplicationRecord content)
        {
            // The ContentIncluded flag decides where the bytes go. When it is set the content is passed to
            // the database in the report below; when it is clear the bytes go only to the local
            // cache and the report carries a null Content.
            var mustreplicate = (content.Disposition & ContentRecordDisposition.ContentIncluded) != 0;

            // For example, if the flag is clear and bytes are present, the bytes go to
            // ContentToCache. If the cache returns a different key, an ApplicationException is
            // thrown and no content report is sent. If no bytes are present, only a trace is
            // written and the report is still sent.
            if (!mustreplicate)
            {
                if (content.Content != null)
                {
                    if (this.ContentToCache == null)
                    {
                        throw new NotSupportedException("E4739-13: content cache not supported.");
                    }

                    var cachedcontentkey = ContentToCache(content.Content);

                    // A non-zero comparison means the cache stored the bytes under a different key
                    // than the one the database will record.
                    if (ByteArrayComparer.CompareS(content.ContentKey, cachedcontentkey) != 0)
                    {
                        throw new ApplicationException("E4739-14: content cache writing mismatch.");
                    }
                }
                else
                {
                    Trace(false, $"W5128-02: content {content.ContentKey.To20String()} not present.");
                }
            }

            db.PrepareProcedure("CUBE_P_ContentReport");

            // Fixed values that mark the report as coming from the replication writer.
            db.AddParameter("UserName", "replicator");
            db.AddParameter("Action", "ReplicationWrite");
            db.AddParameter("ContentKey", content.ContentKey);
            db.AddParameter("ContentKey20", content.ContentKey.To20String());
            db.AddParameter("ContentLength", content.ContentLength);
            // Bytes are sent only when the record is flagged ContentIncluded. Otherwise the report
            // records just the key and the length.
            db.AddParameter("Content", mustreplicate ? content.Content : null);

            this.TraceSQL(db, $"M4708-09: CUBE replication [CUBE_P_ContentReport]:");

            db.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Carries context from one anchor record to the records that follow it, up to the next
        /// anchor. Write creates a new instance for each anchor, and WriteAttachment fills in the
        /// ID and key.
        /// </summary>
        private class State
        {
            public AnchorReplicationRecord Anchor { get; }
            public AttachmentReplicationRecord Attachment { get; }
            /// <summary>
            /// This is the scalar that CUBE_P_RW_Attachment returned for the latest attachment.
            /// </summary>
            public Int32 AttachmentID { get; private set; }
            public Byte[] AttachmentKey { get; private set; }

            public State(AnchorReplicationRecord anchor)
            {
                this.Anchor = anchor;
            }

            public void SetAttachmentID(Int32 id)
            {
                this.AttachmentID = id;
            }
            public void SetAttachmentKey(Byte[] attachmentkey)
            {
                this.AttachmentKey = attachmentkey;
            }
        }

    }
}
