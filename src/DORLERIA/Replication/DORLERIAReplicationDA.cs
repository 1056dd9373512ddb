/*
 * Runs the replication stored procedures through static methods that each take a DbCommandContext,
 * prepare one procedure, bind its parameters, execute it and map any rows into status objects. All
 * methods except ReportResult share one error pattern: the exception is kept in a local, rethrown
 * through PreserveStackTrace, and a finally block hands it to TraceSQL. TraceSQL writes a debug
 * entry only when SQL tracing is on, but writes a warning whenever an error was passed.
 * ReportResult logs its failures and does not rethrow. The write procedures stamp each call with a
 * time from UniqueTimeSource.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Common;
using Common.Data;
using DORLERIA.Publications.Data;
using DORLERIA.Replication.Data;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO;
using DORLERIA.Diagnostics;

namespace DORLERIA.Replication
{
#pragma warning disable 
    public class DORLERIAReplicationDA
    {
        // ------------------------------------------------------------------------
        protected static bool ShowSQL
        {
            // Tracing is on when it is enabled either for this class or for the AONDBSQLTraceFlag
            // type. The getter is evaluated on every access, so a change to either trace setting
            // applies to the next call.
            get => ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicationDA))
                || ClassTrace.IsTraceEnabled(typeof(AONDBSQLTraceFlag));
        }
        // ------------------------------------------------------------------------
        protected static void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", "DORLERIAReplicationDA", message)
                    .WithData(data).Submit();
            }
        }
        // ------------------------------------------------------------------------
        protected static void TraceSQL(DbCommandContext db, string message, Exception error = null, params object[] data)
        {
            // The log data is always ordered as the command's debug string, then the error (null
            // when none), then the caller's data. For example, Pull's success path gives [db
            // string, null, records string].
            object[] metadata = new object[] { db.ToDebugString() }.Append(error).Concat(data).ToArray();
            if (error == null)
            {
                // With no error, the entry is written only when ShowSQL is true.
                Trace(condition: DORLERIAReplicationDA.ShowSQL, message: message, metadata);
            }
            else
            {
                // Failures are logged whatever ShowSQL says, with the exception message appended
                // to the caller's message.
                Warning(true, message + " " + error.Message, metadata);
            }
        }
        // ------------------------------------------------------------------------
        protected static void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateWarning().WithHeader("[{0,-30}] {1}", "DORLERIAReplicationDA", message)
                    .WithData(data).Submit();
            }
        }
        // ------------------------------------------------------------------------
        private enum ReplicationRecordIdentifier
        {
            /// <summary>
            /// Value found in column 0 of each row returned by DORLERIA_P_ReplicationQuery. Only
            /// this value is mapped; other values are logged and skipped.
            /// </summary>
            SetupResult = (int)1,
        }
        // ------------------------------------------------------------------------
        public static IEnumerable<CollectionReplicationStatus> QueryReplicationStatus(
            DbCommandContext db, string collectionuri = null, string repositoryuri = null)
        {
            // Statuses are built in the order the reader returns rows. Null filter arguments are
            // passed on to the procedure as they are.
            var crlist = new List<CollectionReplicationStatus>();
            Exception error = null;

            try
            {
                db.PrepareProcedure("DORLERIA_P_ReplicationQuery");
                db.AddParameter("CollectionURI", collectionuri);
                db.AddParameter("RepositoryURI", repositoryuri);
                using (var rdr = db.Command.ExecuteReader())
                {
                    // The do/while over NextResult reads every result set the procedure returns,
                    // not just the first one.
                    do
                    {
                        while (rdr.Read())
                        {
                            int reclass = rdr.GetInt32(0);
                            switch (reclass)
                            {
                                case (int)ReplicationRecordIdentifier.SetupResult:
                                    var newcollection = rdr.GetString(1);
                                    // A new collection entry starts only when the URI differs from
                                    // the previous row's URI, so rows for one collection must
                                    // arrive next to each other. For example, rows
                                    // (A,r1),(A,r2),(B,r1) give two entries, and A holds two
                                    // publications. Rows (A,r1),(B,r1),(A,r2) would give three
                                    // entries, two of them for A.
                                    if (newcollection != crlist.LastOrDefault()?.CollectionURI)
                                    {
                                        crlist.Add(new CollectionReplicationStatus
                                        {
                                            Publications = new List<CollectionPublisherStatus>(),
                                            CollectionURI = newcollection,
                                        });
                                    }
                                    // Last() always exists here, because the first row always
                                    // differs from the null URI of an empty list and so adds an
                                    // entry.
                                    crlist.Last().Publications.Add(new CollectionPublisherStatus
                                    {
                                        CollectionURI = newcollection,
                                        RepositoryURI = rdr.GetString(2),
                                        LastReplicatedRTS = rdr.ReadDateTime(3, true),
                                        LastChangeRTS = rdr.ReadDateTime(4, true),
                                        LastReceivedAT = rdr.ReadDateTime(5, true),
                                        InstanceKey = rdr.ReadBinary(6),
                                    });
                                    break;

                                default:
                                    // An unknown record class does not stop reading. The row is
                                    // skipped and the loop goes on to the next one.
                                    Warning(true, "W4265-08: record-type " + reclass
                                        + " was not supported, ignored.");
                                    break;
                            }
                        }
                    }
                    while (rdr.NextResult());
                }
            }
            catch (Exception error1)
            {
                // The exception is kept so that the finally block logs this call as a warning
                // rather than a debug entry.
                error = error1;
                throw error1.PreserveStackTrace();
            }
            finally
            {
                // Runs on success and on failure, so every procedure call leaves at most one log
                // entry.
                TraceSQL(db, "M4265-09: DORLERIA procedure [DORLERIA_P_ReplicationQuery]:", error: error);
            }
            return crlist;
        }
        // ------------------------------------------------------------------------
        public static void SetupReplication(DbCommandContext db,
            string collectionuri, string repositoryuri,
            byte[] collectionmanifest = null, bool isdisabled = false)
        {
            // The timestamp is taken before the try block, so it is set even if preparing the
            // procedure fails.
            var ts = UniqueTimeSource.GetUniqueTime();
            Exception error = null;

            try
            {
                db.PrepareProcedure("DORLERIA_P_ReplicationSetup");
                db.AddDateTimeParameter("Timestamp", ts);
                db.AddParameter("CollectionURI", collectionuri);
                db.AddParameter("RepositoryURI", repositoryuri);
                db.AddParameter("CollectionManifest", collectionmanifest);
                // ManifestKey is computed here from the same bytes sent as CollectionManifest, so
                // the two parameters always describe one manifest.
                db.AddParameter("ManifestKey", collectionmanifest.ToSHA256());
                db.AddParameter("IsDisabled", isdisabled);
                db.Command.ExecuteNonQuery();
            }
            catch (Exception error1)
            {
                error = error1;
                throw error1.PreserveStackTrace();
            }
            finally
            {
                TraceSQL(db, "M4265-10: DORLERIA procedure [DORLERIA_P_ReplicationSetup]:", error: error);
            }
        }
        // ------------------------------------------------------------------------
        public static void ReportReplicationStatus(DbCommandContext db,
            string collectionuri = null, string repositoryuri = null,
            DateTime rtssubmitted = default, DateTime atapplied = default,
            string errormessage = null)
        {
            Exception error = null;
            // Each report gets its own time from UniqueTimeSource, separate from the replication
            // times it carries.
            DateTime ts = UniqueTimeSource.GetUniqueTime();

            try
            {
                db.PrepareProcedure("DORLERIA_P_ReplicationReport");
                db.AddDateTimeParameter("Timestamp", ts);
                db.AddParameter("CollectionURI", collectionuri);
                db.AddParameter("RepositoryURI", repositoryuri);

                // Unlike in Pull, default DateTime values are not left out. They go to
                // AddDateTimeParameter unchanged.
                db.AddDateTimeParameter("LastReplicatedRTS", rtssubmitted);
                db.AddDateTimeParameter("LastReceivedAT", atapplied);
                db.AddParameter("ErrorMessage", errormessage);
                db.Command.ExecuteNonQuery();
            }
            catch (Exception error1)
            {
                error = error1;
                throw error1.PreserveStackTrace();
            }
            finally
            {
                TraceSQL(db, "M4265-60: DORLERIA procedure [DORLERIA_P_ReplicationReport]:", error: error);
            }
        }
        // ------------------------------------------------------------------------
        public static IEnumerable<StreamReplicationStatus> Pull(
            DbCommandContext db, string collectionuri, string repositoryuri, bool useaggregate,
            int recordcountlimit = 20, DateTime lastrts = default)
        {
            Exception error = null;
            var records = new List<StreamReplicationStatus>();

            try
            {
                db.PrepareProcedure("DORLERIA_P_Replication_PULL");
                db.AddParameter("CollectionURI", collectionuri);
                // The procedure takes the flag as the integer 1 or 0.
                db.AddParameter("UseAggregate", (useaggregate ? 1 : 0));
                db.AddParameter("RecordCountLimit", recordcountlimit);

                // A null repository URI leaves the parameter unbound, rather than sending a null
                // value.
                if (repositoryuri != null)
                {
                    db.AddParameter("RepositoryURI", repositoryuri);
                }

                // A default lastrts means no starting point was given, so the LastRTS parameter is
                // left out entirely.
                if (default != lastrts)
                {
                    db.AddDateTimeParameter("LastRTS", lastrts);
                }

                using (var reader = db.Command.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            var record = new StreamReplicationStatus();
                            // Mapping starts at column 1; column 0 of each row is not read.
                            record.ReplicationTimestamp = reader.ReadDateTime(1);
                            // A missing ContentClass becomes 0 instead of failing the read.
                            record.ContentClass = reader.ReadInt32(2, optional: true, defaultvalue: 0);
                            record.ContentKey = reader.ReadBinary(3);
                            // The Source column is read as bytes and decoded as UTF-8 text.
                            record.Source = Encoding.UTF8.GetString(reader.ReadBinary(4));
                            record.ChangeSetIdentifier = reader.ReadString(5);
                            record.ChangeSetTime = reader.ReadDateTime(6);
                            record.Author = reader.ReadString(7);
                            records.Add(record);
                        }
                    }
                    while (reader.NextResult());
                }
            }
            catch (Exception error1)
            {
                error = error1;
                throw error1.PreserveStackTrace();
            }
            finally
            {
                // The records read so far are passed as trace data, so a failed call also logs
                // whatever rows were mapped before the error.
                TraceSQL(db, "M4265-61: DORLERIA procedure [DORLERIA_P_Replication_PULL]:", error: error, records.ToDebugString());
            }
            return records;
        }
        // ------------------------------------------------------------------------
        public static void ReportResult(DbCommandContext db, ReplicationResult rr)
        {
            Exception error = null;
            try
            {
                // A null or empty result list does nothing: no procedure is prepared and nothing
                // is logged.
                if ((rr.UploadResults != null) && (0 < rr.UploadResults.Count))
                {
                    DateTime ts = UniqueTimeSource.GetUniqueTime();
                    db.PrepareProcedure("DORLERIA_P_StreamBinding");
                    db.AddParameter("Timestamp", ts);
                    db.AddParameter("RepositoryURI", rr.RepositoryURI);

                    // The three per-item parameters are created once with null values. The loop
                    // reassigns their Value for each upload instead of preparing the procedure
                    // again.
                    var streamkeyparam = db.AddParameter("StreamKey", null);
                    var stsparam = db.AddParameter("ReplicationStatus", null);
                    var errorparam = db.AddParameter("ErrorMessage", null);

                    foreach (RepositoryUploadResult updata in rr.UploadResults)
                    {
                        streamkeyparam.Value = updata.StreamKey;
                        // The status is encoded as 0 for success and 1 for failure.
                        stsparam.Value = (updata.Success ? 0 : 1);
                        // With no error, this becomes null. Otherwise the summary text is
                        // flattened and cut to 256 characters by NormalizeErrorMessage.
                        errorparam.Value = NormalizeErrorMessage(updata.Error?.ToSummaryString());
                        // The trace is written before each execution, so the last trace entry
                        // names the item that was being sent when a failure happened.
                        TraceSQL(db, "M5015-21: DORLERIA procedure [DORLERIA_P_StreamBinding]:");
                        // Each upload result is a separate procedure call. If one call fails, the
                        // loop stops there, and the calls before it have already run.
                        db.Command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception error1)
            {
                error = error1;
                // The error is logged as a warning and not rethrown, so the caller returns
                // normally whether or not every upload result was recorded.
                TraceSQL(db, "M5015-21: DORLERIA procedure [DORLERIA_P_StreamBinding]:", error: error);
            }
        }
        // ------------------------------------------------------------------------
        public static ChangeSetStatus GetChangeSetStatus(DbCommandContext db,
            string collectionuri, byte[] changesetkey)
        {
            Exception error = null;
            ChangeSetStatus entry = null;
            try
            {
                db.PrepareProcedure("DORLERIA_P_ChangeSetRead");
                db.AddParameter("CollectionURI", collectionuri);
                db.AddParameter("ChangeSetKey", changesetkey);
                using (var rdr = db.Command.ExecuteReader())
                {
                    do
                    {
                        while (rdr.Read())
                        {
                            // Each row replaces the previous entry, so the last row read wins. If
                            // no rows come back, the method returns null.
                            entry = new ChangeSetStatus();
                            entry.ChangeSetIdentifier = rdr.ReadString(1);
                            entry.ChangeSetTime = rdr.ReadDateTime(2);
                            entry.Author = rdr.ReadString(3);
                        }
                    }
                    while (rdr.NextResult());
                }
            }
            catch (Exception error1)
            {
                error = error1;
                throw error1.PreserveStackTrace();
            }
            finally
            {
                TraceSQL(db, "M4278-10: DORLERIA procedure [DORLERIA_P_ChangeSetRead]:", error: error);
            }
            return entry;
        }
        // ------------------------------------------------------------------------
        private static string NormalizeErrorMessage(string argument)
        {
            string errormessage;

            // A null argument fails the type test and gives a null message.
            if (argument is string)
            {
                // Each \r and each \n is replaced on its own, so "a\r\nb" becomes "a  b" with two
                // spaces.
                errormessage = Regex.Replace(argument, @"\n|\r", m => " ");
                // Messages are capped at 256 characters. A 300-character message keeps its first
                // 256, and a 255-character one is returned unchanged.
                errormessage = (errormessage.Length < 256) ? errormessage
                    : errormessage.Substring(0, 256);
            }
            else
            {
                errormessage = null;
            }
            return errormessage;
        }
    }
#pragma warning restore 
}
