/*
 * Reads one batch of replication data by calling the CUBE_P_ReplicationRead stored procedure, then
 * sorts the returned rows into a header, a trailer and detail records. While sorting, it checks
 * that anchor timestamps never move backwards. The detail records are then expanded so that
 * signature, anchor and attachment records each come right after a content record read by key
 * through the same open database context. The result carries the header, the trailer, the
 * trailer's RID, the highest anchor RTS and the expanded record list.
 */
using DRATAVEL.Replication.Data;
using DRATAVEL.SQL.Abstract;
using Common.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace DRATAVEL.Replication
{
    public class CUBE4456ReplicationReader : DatabaseAccessorBase, IReplicationReader
    {
        public CUBE4456ReplicationReader(Func<IDbConnection> factory)
            : base(factory)
        { }

        /// <summary>
        /// Enabling tracing for this class also turns on SQL display through ShowSQL.
        /// </summary>
        protected bool Verbose
        {
            get => Common.ClassTrace.IsTraceEnabled(typeof(CUBE4456ReplicationReader));
        }

        protected override bool ShowSQL
        {
            get => (base.ShowSQL || Verbose);
        }

        public ReplicationReadResult ReplicationRead(ReplicationReadParameters parameters)
        {
            ReplicationReadResult result = new ReplicationReadResult();

            List<ReplicationRecord> records = new List<ReplicationRecord>();

            Stopwatch watch = Stopwatch.StartNew();

            using (var db = this.OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_ReplicationRead");

                db.AddParameter("Action", "default");

                db.AddDateTimeParameter("RTSAfter", parameters.RTSAfter);
                db.AddDateTimeParameter("RTSBefore", parameters.RTSBefore);
                db.AddParameter("RID", parameters.RID);
                db.AddParameter("MaxCount", parameters.MaxCount);
                // The kind is sent as its lower-cased string form, so a value printing as
                // "Document" is passed as "document".
                db.AddParameter("EntityKind", parameters.EntityKind.ToString().ToLower());
                db.AddParameter("EntityKey", parameters.EntityKey);

                this.TraceSQL(db, $"M4456-03: CUBE procedure [CUBE_P_ReplicationRead] {(parameters.EntityKey == null ? null : Common.DigestFormatter.To20String(parameters.EntityKey))}:");

                foreach (object r in this.ReadRecords(db))
                {
                    Trace(false, $"M4708-04: CUBE replication record [{r}]:",
                        Common.ObjectDebugFormatter.ToDebugString(r));

                    // Header and trailer are matched before the general ReplicationRecord case, so
                    // a row caught by an earlier pattern is never added to the detail list.
                    switch (r)
                    {
                        case ReplicationHeader header:
                            {
                                result.Header = header;

                            }
                            break;

                        case ReplicationTrailer trailer:
                            {
                                // A trailer with RID 0 has its LastRTS reset to the default value
                                // before being stored, and that RID becomes the result's RID.
                                if (trailer.RID == 0)
                                {
                                    trailer.LastRTS = default;
                                }

                                result.Trailer = trailer;
                                result.RID = trailer.RID;

                            }
                            break;

                        case ReplicationRecord detail:
                            {
                                records.Add(detail);

                                switch (detail)
                                {
                                    case AnchorReplicationRecord anchor:
                                        {
                                            // result.RTS keeps the highest anchor RTS seen so far,
                                            // and equal values pass silently. For example, anchors
                                            // at 10:00, 10:05 and 10:05 pass, but a following
                                            // 10:01 logs a warning and throws, aborting the whole
                                            // read.
                                            if (result.RTS < anchor.RTS)
                                            {
                                                result.RTS = anchor.RTS;
                                            }
                                            else
                                            if (anchor.RTS < result.RTS)
                                            {
                                                this.Warning(true, $"W5128-04: RTS is past: {anchor.RTS:O} < {result.RTS:O}");

                                                throw new ApplicationException("E4757-13: replication sequence problem.");
                                            }

                                        }
                                        break;

                                    // Content records are kept as details but need no ordering
                                    // check.
                                    case ContentReplicationRecord content:
                                        {
                                        }
                                        break;
                                }
                            }
                            break;

                        default:
                            {
                                this.Warning(true, $"W4460-07: CUBE replication record [{r}] was not used.");

                            }
                            break;
                    }
                }

                // SelectMany is lazy, so ToList forces the extra content reads while db is still
                // open inside the using block. These reads happen only after every row from
                // ReadRecords has been consumed.
                result.Records = records.SelectMany(r => PrependContentRecords(db, r))
                    .ToList();
            }

            return result;
        }

        /// <summary>
        /// Iterator that yields an optional content record and then the record itself. Records of
        /// any other type pass through alone.
        /// </summary>
        private IEnumerable<ReplicationRecord> PrependContentRecords(DbCommandContext db, ReplicationRecord record)
        {
            switch (record)
            {
                case SignatureReplicationRecord signature:
                    {
                        yield return this.ReadContentRecord(db, signature.CertificateContentKey);

                    } break;

                case AnchorReplicationRecord anchor:
                    {
                        // do not waste load on anchors with no content
                        if (0 < anchor.ContentLength)
                        {
                            // With a ContentLength of 0, only the anchor itself is yielded.
                            yield return this.ReadContentRecord(db, anchor.AnchorKey);
                        }
                    }
                    break;

                case AttachmentReplicationRecord attachment:
                    {
                        yield return this.ReadContentRecord(db, attachment.ContentKey);
                    }
                    break;
            }

            // The original record always comes last, after any content record that was yielded
            // before it.
            yield return record;
        }
    }
}
