/*
 * Maps the operations of the IDRATAVELDA interface onto CUBE stored procedures. Each public method
 * opens a command context, names a procedure, binds parameters from its arguments and the caller's
 * identity, traces the SQL and filters the returned records by type into a response object. The
 * caller's identity comes from the ticket given to the constructor, and most calls add a timestamp
 * from UniqueTimeSource. Attach runs several private steps inside one transaction: the attachment
 * row, its access entries, retention changes worked out by RetentionAggregator, and a
 * read-notification lookup whose recipients go to the optional notification sink. Retention,
 * permission, subscription and manifest methods loop over keys, names or records and issue one
 * procedure call per item on a shared context.
 */
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL.Security;
using DRATAVEL.Serialization;
using DRATAVEL.SQL.Abstract;
using DRATAVEL.Network;
using Common;
using Common.Collections;
using Common.Data;
using DRATAVEL.Converters;
using IEnumerableExtensions = Common.IEnumerableExtensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;

namespace DRATAVEL.SQL
{
    public class DRATAVELDatabaseAccessor : DatabaseAccessorBase, IDRATAVELDA
    {
        /// <summary>
        /// Identity of the caller. The constructor rejects null, so the null-conditional reads of
        /// Ticket below only ever see a ticket object.
        /// </summary>
        public IAuthorizationTicket Ticket { get; }
        /// <summary>
        /// Bound as the UserName parameter of most procedures. A ticket whose UserName is null is
        /// reported as "anonymous".
        /// </summary>
        public string UserName => Ticket?.UserName ?? "anonymous";
        /// <summary>
        /// Optional sink for read notifications. When it is null, AttachReadNotifications still
        /// queries the recipients but sends nothing.
        /// </summary>
        public INotificationManager NotifySink { get; }
        /// <summary>
        /// The factory is handed to the base class, which opens the connections. The ticket is
        /// required and the notification sink may be omitted.
        /// </summary>
        public DRATAVELDatabaseAccessor(Func<IDbConnection> factory, IAuthorizationTicket ticket, INotificationManager notifysink = null)
            : base(factory)
        {
            Ticket = ticket ?? throw new ArgumentNullException(nameof(ticket));
            NotifySink = notifysink;
        }

        // SQL TRACE
        protected override bool ShowSQL => base.ShowSQL || ClassTrace.IsTraceEnabled(typeof(DRATAVELDatabaseAccessor));
        /// <summary>
        /// Marker type that only gates the backup traces of BackupSetup, BackupListing,
        /// BackupInquiry and BackupReport.
        /// </summary>
        protected bool ShowBackup => ClassTrace.IsTraceEnabled(typeof(CUBEBackupVerboseTraceFlag));
        /// <summary>
        /// Marker type that gates the retention traces, which are passed as the show flag to
        /// TraceSQL and Trace in the retention methods.
        /// </summary>
        protected bool ShowRetention => ClassTrace.IsTraceEnabled(typeof(CUBERetentionProcedureTraceFlag));

        /// <summary>
        /// Runs CUBE_P_ConfigurationControl once. The request's Action enum is passed as its name,
        /// and every returned record is put into Items without filtering by type.
        /// </summary>
        public ConfigurationResponse ConfigurationControl(ConfigurationRequest request)
        {
            var result = new ConfigurationResponse();
            using (var db = OpenDatabase())
            {
                var timestamp = UniqueTimeSource.GetUniqueTime();
                // The shared PrepareProcedure helper binds UserName, Timestamp and Action before
                // the request-specific arguments are added.
                PrepareProcedure(db, "CUBE_P_ConfigurationControl", timestamp, request.Action.ToString());
                db.AddParameter("Argument1", request.Argument1);
                db.AddParameter("Argument2S", request.Argument2S);
                db.AddParameter("Argument2Key", request.Argument2Key);
                // The key is also sent in its To20String form. If Argument2Key is null, this
                // parameter is null as well rather than throwing.
                db.AddParameter("Argument2Key20", request.Argument2Key?.To20String());
                TraceSQL(db, "M4833-03: CUBE procedure [CUBE_P_ConfigurationControl] " + request.Action.ToString());
                // ToList reads the whole result while the context is still open, before the using
                // block disposes it.
                result.Items = ReadRecords(db).ToList();
            }
            return result;
        }

        // AUTHENTICATION and authorization

        public void AuthRequest(Byte[] verifier, String token, AuthRequestParameters arp)
        {
            // Computed once, so the session identifier and the Timestamp parameter come from the
            // same instant.
            var time = UniqueTimeSource.GetUniqueTime();
            // The session identifier is derived from the time and the key identifier (see
            // ComputeSessionIdentifier). It is passed to the procedure, not returned to the
            // caller.
            var sessionid = ComputeSessionIdentifier(time, arp?.KeyIdentifier);
            using (var db = OpenDatabase())
            {
                // Registration of the request is the only authentication call here wrapped in an
                // explicit transaction. It is committed after the records have been read.
                db.BeginTransaction();
                db.PrepareProcedure("CUBE_P_Authenticate");
                db.AddParameter("Action", "request");
                db.AddParameter("Verifier", verifier);
                db.AddParameter("AccessToken", token);
                db.AddParameter("ClientIP", arp?.ClientIP);
                db.AddDateTimeParameter("Timestamp", time);
                db.AddParameter("KeyIdentifier", arp?.KeyIdentifier);
                db.AddParameter("SessionIdentifier", sessionid);
                db.AddParameter("CertificateContentKey", arp?.CertificateContentKey);
                db.AddParameter("CertificateContent", arp?.CertificateContent);
                db.AddParameter("CertificateType", arp?.CertificateType);
                db.AddParameter("PublicKeyInfo", arp?.PublicKeyInfo);
                db.AddParameter("AlgorithmOID", arp?.AlgorithmOID);
                db.AddParameter("CommonName", arp?.UserName);
                // When no parameters are given, the key size falls back to 0.
                db.AddParameter("KeyBitSize", arp?.KeyBitSize ?? 0);
                // The boolean is sent as the integer 1 or 0. A missing arp counts as 0.
                db.AddParameter("IsTrustedName", (arp?.IsTrustedName ?? false) ? 1 : 0);
                TraceSQL(db, "M4286-10: CUBE procedure [CUBE_P_Authenticate] (request) ...", null, arp.ToDebugString());
                // The returned records are discarded. The call is made only for the procedure's
                // side effects.
                ReadRecords(db);
                db.CommitTransaction();
            }
        }

        /// <summary>
        /// Looks up the token data registered for a verifier. The last AuthTokenData row returned
        /// wins.
        /// </summary>
        public AuthTokenData AuthValidate(Object verifier)
        {
            var time = UniqueTimeSource.GetUniqueTime();
            var result = new AuthTokenData();
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_Authenticate");
                db.AddParameter("Action", "verify");
                db.AddParameter("Verifier", verifier);
                db.AddDateTimeParameter("Timestamp", time);
                TraceSQL(db, "M4286-11: CUBE procedure [CUBE_P_Authenticate] (verify) ...");
                // This replaces the empty AuthTokenData created above, so when no row matches,
                // result becomes null.
                result = ReadRecords(db).OfType<AuthTokenData>().LastOrDefault();
            }
            // Covers both cases: no row was found, or a row was found without an access token.
            // Either way the caller gets E4286-07 instead of a partial result.
            if (result?.AccessToken == null)
            {
                throw new ApplicationException("E4286-07: AUTH access token unavailable.");
            }
            return result;
        }

        /// <summary>
        /// Turns an access token into a ticket. A null token gives an anonymous ticket without
        /// touching the database, while an unknown token throws CubeAuthenticationException.
        /// </summary>
        public AuthorizationTicket AuthCheck(String token)
        {
            var time = UniqueTimeSource.GetUniqueTime();
            var result = new AuthorizationTicket();
            if (null != token)
            {
                using (var db = OpenDatabase())
                {
                    db.PrepareProcedure("CUBE_P_Authenticate");
                    db.AddParameter("Action", "check");
                    db.AddDateTimeParameter("Timestamp", time);
                    db.AddParameter("AccessToken", token);
                    TraceSQL(db, "M4287-12: CUBE procedure [CUBE_P_Authenticate] (check) ...");
                    // When several tickets are returned, LastOrDefault takes the final one.
                    result = ReadRecords(db).OfType<AuthorizationTicket>().LastOrDefault();
                    if (null == result)
                    {
                        throw new CubeAuthenticationException("E4287-11: authorization ticket not found.");
                    }
                    // Set only on tickets loaded through a token. The anonymous branch leaves
                    // AuthenticationMethod unset.
                    result.AuthenticationMethod = "AccessToken";
                }
            }
            else
            {
                // Returns the freshly constructed ticket with only UserName filled in.
                result.UserName = "anonymous";
            }
            return result;
        }

        /// <summary>
        /// Records a client certificate under the session identifier the caller supplies. Unlike
        /// AuthRequest, arp is read without null checks, so it must not be null, and no explicit
        /// transaction is started.
        /// </summary>
        public void AuthClientCertificate(String sessionidentifier, AuthRequestParameters arp)
        {
            var time = UniqueTimeSource.GetUniqueTime();
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_Authenticate");
                db.AddParameter("Action", "certificate");
                db.AddParameter("ClientIP", arp.ClientIP);
                db.AddDateTimeParameter("Timestamp", time);
                db.AddParameter("KeyIdentifier", arp.KeyIdentifier);
                db.AddParameter("SessionIdentifier", sessionidentifier);
                db.AddParameter("CertificateContentKey", arp.CertificateContentKey);
                db.AddParameter("CertificateContent", arp.CertificateContent);
                db.AddParameter("CertificateType", arp.CertificateType);
                db.AddParameter("PublicKeyInfo", arp.PublicKeyInfo);
                db.AddParameter("AlgorithmOID", arp.AlgorithmOID);
                db.AddParameter("CommonName", arp.UserName);
                db.AddParameter("KeyBitSize", arp.KeyBitSize);
                db.AddParameter("IsTrustedName", arp.IsTrustedName ? 1 : 0);
                TraceSQL(db, "M4286-10: CUBE procedure [CUBE_P_Authenticate] (certificate) ...");
                // The returned records are not inspected.
                ReadRecords(db);
            }
        }
        /// <summary>
        /// Collects permissions breadth-first. The user's own rows are read first, then the rows of
        /// each group the user belongs to, then those groups' groups, and so on. For example, user
        /// u in group g1, and g1 in g2, gives three procedure calls (u, g1, g2), and GroupURIs
        /// becomes [u, g1, g2].
        /// </summary>
        public PermissionUserInfo PermissionsRead(string username)
        {
            var needsToRead = new Queue<string>();
            // Holds every name already queued, starting with the user itself. This is why the user
            // name also shows up in GroupURIs, and why cyclic memberships are read only once.
            var tested = new HashSet<string>();
            var accumulator = new OrderedSet<PermissionLevel>();
            tested.Add(username);
            needsToRead.Enqueue(username);
            using (var db = OpenDatabase())
            {
                while (0 < needsToRead.Count)
                {
                    // The same context is reused for every name. PrepareProcedure starts a fresh
                    // call on it each time round the loop.
                    String nametoread = needsToRead.Dequeue();
                    db.PrepareProcedure("CUBE_P_PermissionsRead");
                    db.AddParameter("UserName", nametoread);
                    // ToList reads the whole result set before the items are handled.
                    foreach (var item in ReadRecords(db).ToList())
                    {
                        switch (item)
                        {
                            case PermissionRecord record:
                                accumulator.Add(record.Permission);
                                break;
                            case GroupMemberResult membership:
                                // HashSet.Add returns false for a group already seen, so each
                                // group is queued at most once.
                                if (tested.Add(membership.GroupURI))
                                {
                                    needsToRead.Enqueue(membership.GroupURI);
                                }
                                break;
                            default:
                                // Any record that is neither a permission nor a membership is
                                // reported as a warning and skipped.
                                Warning(true, "W5029-04: record [" + item + "] was not used.");
                                break;
                        }
                    }
                    TraceSQL(db, "U4914-05: CUBE procedure [CUBE_P_PermissionsRead] " + nametoread + ":");
                }
            }
            var permissionInfo = new PermissionUserInfo();
            permissionInfo.Permissions = accumulator.ToList();
            permissionInfo.GroupURIs = tested.ToList();
            permissionInfo.UserName = username;
            // This trace is gated by ShowSQL, the same flag the class's SQL traces use.
            Trace(ShowSQL, "U5029-07: CUBE user " + username.Quote() + " permission information:", accumulator.ToSeparatorList(null), permissionInfo.ToDebugString());
            return permissionInfo;
        }

        /// <summary>
        /// Reports an event for one content key through CUBE_P_ContentReport and expects a single
        /// ContentStatus back, obtained through TheOneAndOnly.
        /// </summary>
        public ContentStatus ContentReport(Byte[] contentkey, ContentEventCode eventcode, long? filesize = default(long?), String containeruri = null)
        {
            var now = UniqueTimeSource.GetUniqueTime();
            // Here, and in the other content methods, the context is built directly on
            // GetConnection with the flag true, instead of through OpenDatabase.
            using (var db = new DbCommandContext(GetConnection(), true))
            {
                PrepareProcedure(db, "CUBE_P_ContentReport", now, eventcode.ToString());
                db.AddParameter("ContentKey", contentkey);
                db.AddParameter("ContentKey20", contentkey.To20String());
                // A null filesize is passed through as a null ContentLength.
                db.AddParameter("ContentLength", filesize);
                db.AddParameter("ContainerURI", containeruri);
                // The container kind is always sent as 1, the same value ContentContainerRegister
                // sends as Kind.
                db.AddParameter("ContainerKind", 1);
                TraceSQL(db, "M4265-05: CUBE procedure [CUBE_P_ContentReport] " + contentkey.To20String() + ", " + eventcode.ToString() + ":");
                ContentStatus result = ReadRecords(db).OfType<ContentStatus>().TheOneAndOnly();
                return result;
            }
        }
        /// <summary>
        /// Lists the registered content containers. Only ContentContainerStatus rows are kept.
        /// </summary>
        public ContentContainerCollection ContentContainers()
        {
            var now = UniqueTimeSource.GetUniqueTime();
            var result = new ContentContainerCollection();
            using (var db = new DbCommandContext(GetConnection(), true))
            {
                PrepareProcedure(db, "CUBE_P_ContentControl", now, "ContainerListing");
                TraceSQL(db, "M4729-10: CUBE procedure [CUBE_P_ContentControl] ContainerListing:");
                result.Containers = ReadRecords(db).OfType<ContentContainerStatus>().ToList();
            }
            return result;
        }

        /// <summary>
        /// Returns one page of content rows after a given key. RowCountLimit caps the page size.
        /// </summary>
        public ContentStatusCollection ContentListing(int afterkey, int maxcount)
        {
            var result = new ContentStatusCollection();
            using (var db = new DbCommandContext(GetConnection(), true))
            {
                // A default DateTime is bound as the timestamp for this read-only listing.
                PrepareProcedure(db, "CUBE_P_ContentControl", default(DateTime), "ContentListing");
                db.AddParameter("IterationKey", afterkey);
                db.AddParameter("RowCountLimit", maxcount);
                TraceSQL(db, "M4729-10: CUBE procedure [CUBE_P_ContentControl] ContentListing:");
                result.Contents = ReadRecords(db).OfType<ContentStatus>().ToList();
            }
            // LastKey feeds the next call's afterkey. For example, with afterkey 100 and rows
            // whose ContentIDs are 101 to 150, LastKey is 150. An empty page keeps 100, so
            // repeating the call asks for the same position again.
            result.LastKey = (0 < result.Contents.Count) ? result.Contents.Last().ContentID : afterkey;
            return result;
        }

        /// <summary>
        /// Reads one content item with its bindings and retentions. The item is looked up by the
        /// iteration key, and the content key is sent as well when given.
        /// </summary>
        public ContentStatus ContentInfo(int key, byte[] contentkey = null)
        {
            ContentStatus result = null;
            List<ContentBinding> bindings = null;
            List<RetentionStatus> retentions = null;
            using (var db = new DbCommandContext(GetConnection(), true))
            {
                PrepareProcedure(db, "CUBE_P_ContentControl", default(DateTime), "ContentInfo");
                // The cast to object keeps a null key bound through the object overload of
                // AddParameter.
                db.AddParameter("ContentKey", (object)contentkey);
                db.AddParameter("IterationKey", key);
                TraceSQL(db, "M4729-10: CUBE procedure [CUBE_P_ContentControl] ContentInfo:");
                foreach (var item in ReadRecords(db))
                {
                    switch (item)
                    {
                        case ContentStatus content:
                            // If several ContentStatus rows arrive, the last one is the one
                            // returned.
                            result = content;
                            break;
                        case ContentBinding binding:
                            // The lists are created only when a matching row appears, so an item
                            // with no bindings or retentions keeps null in those properties.
                            bindings = bindings ?? new List<ContentBinding>();
                            bindings.Add(binding);
                            break;
                        case RetentionStatus retention:
                            retentions = retentions ?? new List<RetentionStatus>();
                            retentions.Add(retention);
                            break;
                        default:
                            Warning(true, "W4917-09: record [" + item + "] was not used.");
                            break;
                    }
                }
                // Bindings and retentions are attached only when a content row was found.
                // Otherwise the method returns null and the collected lists are dropped.
                if (null != result)
                {
                    result.Bindings = bindings;
                    result.Retentions = retentions;
                }
            }
            return result;
        }

        /// <summary>
        /// Registers a container URI, always with kind 1, and returns the single status row.
        /// </summary>
        public ContentContainerStatus ContentContainerRegister(string uri)
        {
            var now = UniqueTimeSource.GetUniqueTime();
            using (var db = new DbCommandContext(GetConnection(), true))
            {
                PrepareProcedure(db, "CUBE_P_ContentControl", now, "ContainerRegister");
                db.AddParameter("URI", uri);
                db.AddParameter("Kind", 1);
                TraceSQL(db, "M4729-14: CUBE procedure [CUBE_P_ContentControl] ContainerRegister:");
                ContentContainerStatus result = ReadRecords(db).OfType<ContentContainerStatus>().TheOneAndOnly();
                return result;
            }
        }

        /// <summary>
        /// Stores an attachment under an anchor in one transaction. The steps run in order: the
        /// attachment row, its access entries, the retention changes, and the read-notification
        /// lookup. Only after all of these is the commit made.
        /// </summary>
        public AttachResult Attach(Byte[] anchorkey, AttachParameters p, SignatureStatus sigstat)
        {
            AttachResult result = null;
            // The attachment key is derived from the anchor key and the parameters before any
            // database work. It links all the later steps.
            var attachmentkey = new AttachmentSerializer().ComputeAttachmentKey(anchorkey, p);
            // One timestamp is shared by every step of the attach, so all of its rows carry the
            // same time.
            var now = UniqueTimeSource.GetUniqueTime();
            using (var db = OpenDatabase())
            {
                db.BeginTransaction();
                // On a connection whose runtime type name is VdbConnection, a fixed SQL text
                // naming the three procedures used below is executed first, inside the same
                // transaction.
                if (db.Command.Connection.GetType().Name == "VdbConnection")
                {
                    db.PrepareSQL("VMLS1 PROCEDURE CUBE_P_ATTACH PROCEDURE CUBE_P_RetentionControl PROCEDURE CUBE_P_AttachmentAccessSet");
                    db.Command.ExecuteNonQuery();
                }
                result = AttachMain(db, now, anchorkey, attachmentkey, p, sigstat);
                AttachAccessControl(db, attachmentkey, p.AccessControl, now);
                // AttachOrStamp, AttachOrReplace and Detach map to a retention action; any other
                // attach action throws here, after the attachment row was written but before
                // commit.
                RetentionAction retentionaction = RetentionActionFromAttachAction(p.ActionCode);
                RetentionApply(db, attachmentkey, RetentionKind.Attachment, p.Retention, now, retentionaction, anchorkey);
                // The notification is sent from inside this step, which runs before
                // CommitTransaction.
                AttachReadNotifications(db, anchorkey, attachmentkey, now);
                db.CommitTransaction();
            }
            // Checked after the context is disposed. A null AttachResult surfaces as E4265-23.
            if (null == result)
            {
                throw new ApplicationException("E4265-23: result expected.");
            }
            return result;
        }

        /// <summary>
        /// Lists the attach results of an anchor. A null anchor key is rejected, while null
        /// parameters fall back to a default QueryParameters object.
        /// </summary>
        public QueryResponse Query(Byte[] anchorkey, QueryParameters p)
        {
            if (anchorkey == null)
                throw new ArgumentNullException(nameof(anchorkey));
            if (p == null)
                p = new QueryParameters();
            IDataReader reader;
            var response = new QueryResponse();
            response.AnchorKey = anchorkey;
            DbCommandContext db;
            var now = UniqueTimeSource.GetUniqueTime();
            using (db = OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_QUERY");
                db.AddParameter("UserName", this.UserName);
                // UniqueTimeSource.GetUniqueTime is cast to DateTime here before it is bound as
                // the timestamp.
                db.AddDateTimeParameter("Timestamp", (DateTime)now);
                db.AddParameter("AnchorKey", anchorkey);
                db.AddParameter("ContentType", p.ContentType);
                db.AddDateTimeParameter("After", p.After);
                db.AddDateTimeParameter("Before", p.Before);
                db.AddParameter("Direction", (int)p.Direction);
                db.AddParameter("Fetch", p.Fetch);
                // The After and Before bounds appear in the trace text only when they differ from
                // default, in round-trip "O" format.
                TraceSQL(db, "M4271-12: CUBE procedure [CUBE_P_QUERY] "
                    + anchorkey.To20String()
                    + (p.After == default ? "" : " after " + p.After.ToString("O"))
                    + (p.Before == default ? "" : " before " + p.Before.ToString("O")) + ":");
                // Reads the command directly instead of through ReadRecords, and walks every
                // result set with NextResult.
                using (reader = db.Command.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            // Records that are not AttachResult are skipped. WithAttachResult's
                            // return value replaces response, so the response must be reassigned
                            // on each item for the result to be kept.
                            if (ReadRecord(reader) is AttachResult item)
                                response = response.WithAttachResult(item);
                        }
                    } while (reader.NextResult());
                }
            }
            return response;
        }

        /// <summary>
        /// Throws NotSupportedException for every request. No procedure is called.
        /// </summary>
        public DeleteResponse Delete(DeleteRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs CUBE_P_QUOTA with the request's action and arguments, and returns all records
        /// unfiltered.
        /// </summary>
        public QuotaResponse Quota(QuotaRequest request)
        {
            var response = new QuotaResponse();
            using (var db = OpenDatabase())
            {
                var timestamp = UniqueTimeSource.GetUniqueTime();
                PrepareProcedure(db, "CUBE_P_QUOTA", timestamp, request.Action.ToString());
                db.AddParameter("AffectedUserName", request.AffectedUserName);
                db.AddParameter("UserNameRestriction", request.UserNameRestriction);
                db.AddParameter("CapacityRequested", request.CapacityRequested);
                db.AddParameter("QuotaRequested", request.QuotaRequested);
                db.AddParameter("VoucherCode", request.VoucherCode);
                // Passes true as the show flag, where the retention and backup calls pass
                // ShowRetention or ShowBackup.
                TraceSQL(db, true, "M4915-09: CUBE procedure [CUBE_P_QUOTA]:");
                response.Items = ReadRecords(db).ToList();
            }
            return response;
        }

        /// <summary>
        /// Dispatches a retention request to one of the private retention helpers. All of them
        /// share a single context. The parameters are normalized first, so null or empty parameters
        /// become one default entry.
        /// </summary>
        public RetentionResponse Retain(RetentionRequest request)
        {
            var response = new RetentionResponse();
            RetentionParameters[] retention;
            var now = UniqueTimeSource.GetUniqueTime();
            retention = RetentionParametersNormalize(request.Parameters);
            using (var db = OpenDatabase())
            {
                switch (request.Action)
                {
                    case RetentionAction.ListPolicies:
                        response.Policies = RetentionPolicyListing(db);
                        break;
                    case RetentionAction.StampPolicy:
                    // ReplacePolicy shares the StampPolicy branch, and both are applied with the
                    // StampPolicy action.
                    case RetentionAction.ReplacePolicy:
                        response.Results = RetentionApply(db, now, request.Affected, retention, RetentionAction.StampPolicy);
                        break;
                    case RetentionAction.Inquiry:
                        // Inquiry requires stream keys. RetentionRead throws E5054-12 when
                        // Affected or its StreamKeys is null.
                        response.Results = RetentionRead(db, request.Affected, retention).ToList();
                        break;
                    case RetentionAction.StreamListing:
                        response.Results = RetentionStreamListing(db, retention);
                        break;
                    default:
                        // Any other action throws E4449-21, but only after the database has been
                        // opened.
                        throw new ArgumentException("E4449-21: CUBE method RETAIN action " + request.Action.ToString() + " was not supported.");
                }
            }
            return response;
        }

        /// <summary>
        /// Reads status records for the caller's session. The shared helper receives a null action,
        /// so no Action parameter is bound.
        /// </summary>
        public StatusResponse Status(StatusRequest request)
        {
            var response = new StatusResponse();
            using (var db = OpenDatabase())
            {
                var timestamp = UniqueTimeSource.GetUniqueTime();
                PrepareProcedure(db, "CUBE_P_STATUS", timestamp, null);
                db.AddParameter("SessionIdentifier", Ticket?.SessionIdentifier);
                TraceSQL(db, "M4365-18: CUBE procedure [CUBE_P_STATUS] ...");
                response.Items = ReadRecords(db).ToList();
            }
            // The false flag gates this trace.
            Trace(false, "M4724-06: CUBE database STATUS response:", response.ToDebugString());
            return response;
        }

        /// <summary>
        /// Adds, then removes, the listed stream subscriptions on one context. Only
        /// SubscriptionStatus rows from both passes are returned, in that order.
        /// </summary>
        public SubscribeResponse Subscribe(SubscribeRequest request)
        {
            var result = new List<object>();
            var response = new SubscribeResponse();
            using (var db = OpenDatabase())
            {
                var timestamp = UniqueTimeSource.GetUniqueTime();
                // Both passes use the same timestamp. The removals are issued after all the
                // additions.
                result.AddRange(SubscribeStreamKeys(db, request.Add, "add", timestamp));
                result.AddRange(SubscribeStreamKeys(db, request.Remove, "remove", timestamp));
            }
            response.Results = result.OfType<SubscriptionStatus>().ToList();
            return response;
        }

        /// <summary>
        /// Registers group memberships, one CUBE_P_GroupMemberRegister call per record. All of them
        /// are stamped with the same time and attributed to the caller.
        /// </summary>
        public GroupMemberResult[] Manifest(GroupMemberRecord[] records)
        {
            var now = UniqueTimeSource.GetUniqueTime();
            var result = new List<DRATAVEL.Data.GroupMemberResult>();
            using (var db = OpenDatabase())
            {
                foreach (var member in records)
                {
                    db.PrepareProcedure("CUBE_P_GroupMemberRegister");
                    db.AddParameter("UserName", UserName);
                    db.AddDateTimeParameter("Timestamp", now);
                    db.AddParameter("GroupURI", member.GroupURI);
                    db.AddParameter("Evidence", member.Evidence);
                    db.AddParameter("MemberName", member.MemberName);
                    db.AddParameter("RoleName", member.RoleName);
                    db.AddParameter("SignerName", member.SignerName);
                    db.AddDateTimeParameter("NotBefore", member.NotBefore);
                    db.AddDateTimeParameter("NotAfter", member.NotAfter);
                    TraceSQL(db, "M4538-01: CUBE procedure [CUBE_P_GroupMemberRegister] " + member.MemberName + ":");
                    result.AddRange(ReadRecords(db).OfType<GroupMemberResult>());
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Applies or reads access-control records. A non-query record expands into one
        /// CUBE_P_PermissionSet call per permission level from TranslateAccessControl. A query
        /// record reads the affected user's permissions instead.
        /// </summary>
        public AccessControlResult[] Manifest(AccessControlRecord[] aclist)
        {
            var result = new List<DRATAVEL.Data.AccessControlResult>();
            var now = UniqueTimeSource.GetUniqueTime();
            using (var db = OpenDatabase())
            {
                foreach (var record in aclist)
                {
                    if (!record.IsQuery)
                    {
                        // For example, the AddClients privilege with permission None yields two
                        // levels, so two grant or revoke calls are made. The Unspecified privilege
                        // yields none, and then no call is made for that record.
                        foreach (var permission in TranslateAccessControl(record.Privilege, record.Permission))
                        {
                            db.PrepareProcedure("CUBE_P_PermissionSet");
                            db.AddParameter("UserName", UserName);
                            db.AddDateTimeParameter("Timestamp", now);
                            // IsRevoke picks between the "revoke" and "grant" action strings. The
                            // same record fields are sent either way.
                            db.AddParameter("Action", record.IsRevoke ? "revoke" : "grant");
                            db.AddParameter("AffectedUserName", record.UserName);
                            db.AddParameter("PermissionLevel", (int)permission);
                            db.AddParameter("InitialQuota", record.InitialQuota);
                            TraceSQL(db, "M4538-01: CUBE procedure [CUBE_P_PermissionSet] " + record.UserName + ", " + record.Privilege + ":");
                            result.AddRange(ReadRecords(db).OfType<AccessControlResult>());
                        }
                    }
                    else
                    {
                        db.PrepareProcedure("CUBE_P_PermissionsRead");
                        db.AddParameter("UserName", record.UserName);
                        // A query asks for the ExplicitBoth format and keeps only
                        // AccessControlResult rows.
                        db.AddParameter("Format", (int)AccessControlFormat.ExplicitBoth);
                        TraceSQL(db, "M5004-20: CUBE procedure [CUBE_P_PermissionsRead] " + UserName + ":");
                        result.AddRange(ReadRecords(db).OfType<AccessControlResult>());
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Used by Attach to turn the attach action into the retention action handed to
        /// RetentionApply.
        /// </summary>
        private RetentionAction RetentionActionFromAttachAction(AttachAction attachaction)
        {
            RetentionAction result;
            switch (attachaction)
            {
                case AttachAction.AttachOrStamp:
                    // AttachOrStamp adds a policy to the attachment's retention.
                    result = RetentionAction.AddPolicy;
                    break;
                case AttachAction.AttachOrReplace:
                    // AttachOrReplace stamps the policy.
                    result = RetentionAction.StampPolicy;
                    break;
                case AttachAction.Detach:
                    // a detached attachment is retained no longer
                    result = RetentionAction.Deactivate;
                    break;
                default:
                    throw new NotSupportedException("E4452-10: CUBE method ATTACH action " + attachaction + " was not supported.");
            }
            return result;
        }

        /// <summary>
        /// Runs a single retention action on one item in its own transaction. The policy owner and
        /// storage group are split out of policyname relative to the caller, and a policy key is
        /// built from them.
        /// </summary>
        public RetentionResult RetentionControl(Byte[] itemkey, RetentionAction action, string policyname, RetentionKind itemkind = RetentionKind.Anchor)
        {
            // The caller's name is passed in so ExtractPolicyName can resolve policyname against
            // the caller.
            PolicyNameConverter.ExtractPolicyName(UserName, policyname, out var policyowner, out var storagegroup);
            var rtr = new RetentionResult();
            rtr.ItemKey = itemkey;
            Byte[] policykey = PolicyNameConverter.BuildPolicyKey(policyowner, storagegroup);
            var now = UniqueTimeSource.GetUniqueTime();
            using (var db = new DbCommandContext(GetConnection(), true))
            {
                db.BeginTransaction();
                db.PrepareProcedure("CUBE_P_RetentionControl");
                db.AddParameter("UserName", UserName);
                db.AddDateTimeParameter("Timestamp", now);
                db.AddParameter("Action", action.ToString());
                db.AddParameter("ItemKey", itemkey);
                db.AddParameter("PolicyKey", policykey);
                db.AddParameter("PolicyOwner", policyowner);
                db.AddParameter("StorageGroup", storagegroup);
                db.AddParameter("ItemKind", itemkind);
                TraceSQL(db, ShowRetention, "M4364-08: CUBE procedure [CUBE_P_RetentionControl] " + itemkey.To20String() + ", " + action.ToString() + ":");
                // The rows are filtered before CommitTransaction, so the entries are read while
                // the transaction is still open.
                var rows = ReadRecords(db);
                rtr.Entries = rows.OfType<RetentionStatus>().ToList();
                db.CommitTransaction();
            }
            return rtr;
        }

        /// <summary>
        /// Runs CUBE_P_RetentionCollect for one policy ID, stamped with the current time. Nothing
        /// is returned.
        /// </summary>
        public void RetentionCollect(int policyid)
        {
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_RetentionCollect");
                var now = UniqueTimeSource.GetUniqueTime();
                db.AddDateTimeParameter("Timestamp", now);
                db.AddParameter("PolicyID", policyid);
                TraceSQL(db, "M4454-07: CUBE procedure [CUBE_P_RetentionCollect] " + policyid + ":");
                ReadRecords(db);
            }
        }

        /// <summary>
        /// Reads the retention entries of one item, with one Inquiry call per parameter set, and
        /// concatenates the results. Every policy named must belong to the caller, otherwise
        /// E5055-04 is thrown before the call for that parameter set.
        /// </summary>
        private List<RetentionStatus> RetentionInquire(DbCommandContext db, Byte[] itemkey, IEnumerable<RetentionParameters> parameters)
        {
            var result = new List<RetentionStatus>();
            // With null or empty parameters there is still one default entry, so one inquiry is
            // always made.
            parameters = RetentionParametersNormalize(parameters);
            foreach (var item in parameters)
            {
                PolicyNameConverter.ExtractPolicyName(UserName, item.PolicyName, out var policyowner, out var storagegroup);
                if (policyowner != UserName)
                {
                    throw new NotSupportedException("E5055-04: policy access not allowed.");
                }
                db.PrepareProcedure("CUBE_P_RetentionControl");
                db.AddParameter("UserName", UserName);
                db.AddParameter("Action", "Inquiry");
                db.AddParameter("ItemKey", itemkey);
                if (policyowner != UserName)
                    db.AddParameter("PolicyOwner", policyowner);
                db.AddParameter("StorageGroup", storagegroup);
                TraceSQL(db, ShowRetention, "M4364-10: CUBE procedure [CUBE_P_RetentionControl] " + itemkey.To20String() + ", Inquiry:");
                result.AddRange(ReadRecords(db).OfType<RetentionStatus>());
            }
            return result;
        }

        /// <summary>
        /// Guarantees at least one entry. Null or an empty sequence becomes a single default
        /// RetentionParameters, and any other input is copied into an array.
        /// </summary>
        private RetentionParameters[] RetentionParametersNormalize(IEnumerable<RetentionParameters> parameters)
        {
            if (parameters == null || !parameters.Any())
            {
                parameters = new[] { new RetentionParameters() };
            }
            return parameters.ToArray();
        }

        /// <summary>
        /// Returns one RetentionResult per stream key, each filled by RetentionInquire. A missing
        /// key set throws E5054-12.
        /// </summary>
        private IEnumerable<RetentionResult> RetentionRead(DbCommandContext db, StreamKeySet affected, IEnumerable<RetentionParameters> parameters)
        {
            var results = new List<RetentionResult>();
            parameters = RetentionParametersNormalize(parameters);
            var keys = affected?.StreamKeys;
            if (keys != null)
            {
                // AddRange runs the Select at once, so every inquiry uses db before this method
                // returns.
                results.AddRange(keys.Select(s => new RetentionResult() {ItemKey = s, Entries = RetentionInquire(db, s, parameters)}));
            }
            else
            {
                throw new ArgumentException("E5054-12: stream-key argument missing.");
            }
            return results;
        }

        /// <summary>
        /// Applies one action to each stream key in a separate transaction. The key's entries are
        /// then read back inside that transaction, so each result shows the state after the change.
        /// Keys handled before a failure have already passed CommitTransaction.
        /// </summary>
        private List<RetentionResult> RetentionApply(DbCommandContext db, DateTime timestamp, StreamKeySet affected, IEnumerable<RetentionParameters> parameters, RetentionAction action)
        {
            var result = new List<RetentionResult>();
            foreach (var s in affected.StreamKeys)
            {
                db.BeginTransaction();
                RetentionApply(db, s, RetentionKind.Anchor, parameters, timestamp, action);
                result.Add(new DRATAVEL.Data.RetentionResult() {ItemKey = s, Entries = RetentionInquire(db, s, parameters).ToList()});
                db.CommitTransaction();
            }
            return result;
        }

        /// <summary>
        /// Works out and runs the retention changes for one item. It does not start or commit a
        /// transaction, so it relies on the caller to do so: Attach and the list overload both do.
        /// </summary>
        private void RetentionApply(DbCommandContext db, byte[] itemkey, RetentionKind kind, IEnumerable<RetentionParameters> parameters, DateTime timestamp, RetentionAction actioncode = RetentionAction.AddPolicy, byte[] anchorkey = null)
        {
            // The current entries are read first, so Aggregate can compare what exists with what
            // is requested.
            var inquiry = RetentionInquire(db, itemkey, parameters);
            // The requested parameters are validated for the caller's ticket and action. The
            // aggregated result can hold a different number of changes than was requested.
            RetentionParameters[] initialchanges = RetentionAggregator.ValidateParameters(parameters, Ticket, actioncode).ToArray();
            RetentionParameters[] retentionchanges = RetentionAggregator.Aggregate(inquiry, initialchanges, Ticket, actioncode).ToArray();
            Trace(ShowRetention, LogSeverity.Debug, "M4364-12: CUBE retention " + itemkey.To20String() + " action " + actioncode + " apply " + retentionchanges.Count() + " change(s):", inquiry.ToDebugString(), initialchanges.ToDebugString(), retentionchanges.ToDebugString());

            // One CUBE_P_RetentionControl call is made per aggregated change, with that change's
            // own ActionCode rather than actioncode. When there are no changes, no procedure is
            // called.
            foreach (var change in retentionchanges)
            {
                PolicyNameConverter.ExtractPolicyName(UserName, change.PolicyName, out var policyowner, out var storagegroup);
                Byte[] policykey = PolicyNameConverter.BuildPolicyKey(policyowner, storagegroup);
                db.PrepareProcedure("CUBE_P_RetentionControl");
                db.AddParameter("UserName", UserName);
                db.AddDateTimeParameter("Timestamp", timestamp);
                db.AddParameter("Action", change.ActionCode.ToString());
                db.AddParameter("ItemKey", itemkey);
                db.AddParameter("PolicyKey", policykey);
                db.AddParameter("PolicyOwner", policyowner);
                db.AddParameter("StorageGroup", storagegroup);
                db.AddParameter("ItemKind", kind);
                // The anchor key is bound only as given. Attach passes it, while the list overload
                // leaves it null.
                db.AddParameter("AnchorKey", anchorkey);
                TraceSQL(db, ShowRetention, "M4364-11: CUBE procedure [CUBE_P_RetentionControl] " + itemkey.To20String() + ", " + change.ActionCode.ToString() + ":");
                var rows = ReadRecords(db);
                var result = rows.OfType<DRATAVEL.Data.RetentionStatus>().ToArray();
            }
        }

        /// <summary>
        /// Lists the retention policies visible to the caller.
        /// </summary>
        private List<RetentionPolicyStatus> RetentionPolicyListing(DbCommandContext db)
        {
            db.PrepareProcedure("CUBE_P_PolicyRead");
            db.AddParameter("UserName", this.UserName);
            TraceSQL(db, "U4449-22: CUBE procedure [CUBE_P_PolicyRead]");
            return ReadRecords(db).OfType<RetentionPolicyStatus>().ToList();
        }

        /// <summary>
        /// Lists the streams held under each policy. The result holds one RetentionResult per
        /// parameter set, with columns read by position: 0 is the stream key, 1 is the item kind (0
        /// when null) and 2 is the file size (0 when null).
        /// </summary>
        private List<RetentionResult> RetentionStreamListing(DbCommandContext db, IEnumerable<RetentionParameters> parameters)
        {
            var result = new List<RetentionResult>();
            foreach (var p in parameters)
            {
                // The owner part of the policy name is bound as policyname here and used only to
                // build the policy key. Only the key is sent to the procedure.
                PolicyNameConverter.ExtractPolicyName(UserName, p.PolicyName, out var policyname, out var storagegroup);
                Byte[] policykey = PolicyNameConverter.BuildPolicyKey(policyname, storagegroup);
                db.PrepareProcedure("CUBE_P_RetentionControl");
                db.AddParameter("UserName", UserName);
                db.AddParameter("Action", "StreamListing");
                db.AddParameter("PolicyKey", policykey);
                TraceSQL(db, ShowRetention, "R5054-13: CUBE procedure [CUBE_P_RetentionControl] stream-listing:");
                using (var reader = db.Command.ExecuteReader())
                {
                    RetentionResult rtr = new RetentionResult();
                    rtr.StreamInfos = new List<RetentionStreamStatus>();
                    // The result is added before any rows are read, so a policy with no streams
                    // still gives an entry with an empty list.
                    result.Add(rtr);
                    do
                    {
                        while (reader.Read())
                        {
                            RetentionStreamStatus rtss = new RetentionStreamStatus();
                            rtss.StreamKey = reader.ReadBinary(0, false);
                            rtss.ItemKind = reader.ReadInt32(1, true, 0);
                            rtss.FileSize = reader.ReadInt64(2, true, 0L);
                            rtr.StreamInfos.Add(rtss);
                        }
                    } while (reader.NextResult());
                }
            }
            return result;
        }

        /// <summary>
        /// When no kind is given, it defaults to "catalog" without a key and to "anchor" with one.
        /// A missing status row comes back as an empty ConsensusReplicationStatus, not null.
        /// </summary>
        public ConsensusReplicationStatus ReplicationStatus(Byte[] itemkey = null, String itemkind = null)
        {
            itemkind = itemkind ?? (null == itemkey ? "catalog" : "anchor");
            using (var db = new DbCommandContext(GetConnection(), true))
            {
                db.PrepareProcedure("CUBE_P_ReplicationStatus");
                db.AddParameter("EntityKind", itemkind);
                db.AddParameter("EntityKey", itemkey);
                var status = ReadRecords(db).OfType<ConsensusReplicationStatus>().FirstOrDefault();
                if (null == status)
                {
                    status = new ConsensusReplicationStatus();
                }
                return status;
            }
        }

        /// <summary>
        /// Writes the attachment row through CUBE_P_ATTACH and expects exactly one AttachResult,
        /// obtained through TheOneAndOnly. The signer is taken from the verified signature status,
        /// not from the parameters.
        /// </summary>
        private AttachResult AttachMain(DbCommandContext db, DateTime timestamp, byte[] anchorkey, byte[] attachmentkey, AttachParameters p, SignatureStatus sigstat)
        {
            AttachResult result;
            var signer = sigstat?.Signer;
            db.PrepareProcedure("CUBE_P_ATTACH");
            db.AddParameter("UserName", UserName);
            db.AddDateTimeParameter("Timestamp", timestamp);
            db.AddParameter("Action", p.ActionCode.ToString());
            db.AddParameter("AnchorKey", anchorkey);
            db.AddParameter("AnchorKey20", anchorkey.To20String());
            db.AddParameter("ContentKey", p.ContentKey);
            db.AddParameter("ContentKey20", p.ContentKey.To20String());
            var content = p.Content;
            // ContentLength is bound only when content is present. Without content, the parameter
            // is left out entirely rather than sent as null.
            if (null != content)
            {
                db.AddParameter("ContentLength", content.Length);
            }
            db.AddParameter("ContentType", p.ContentType);
            db.AddParameter("ContentIndex", p.Index);
            db.AddParameter("AttachmentKey", attachmentkey);
            db.AddParameter("AttachmentKey20", attachmentkey.To20String());
            db.AddParameter("SignatureMethod", p.Signature?.Method);
            db.AddParameter("SignerUserName", signer?.UserName);
            db.AddParameter("SignerKeyIdentifier", signer?.KeyIdentifier);
            // SignatureTime is bound only when a signature carries a non-default time.
            if (p.Signature != null && p.Signature.SignatureTime != default)
            {
                db.AddDateTimeParameter("SignatureTime", p.Signature.SignatureTime);
            }
            db.AddParameter("SignatureData", p.Signature?.VerifyData);
            db.AddDateTimeParameter("Expires", p.Expires);
            db.AddParameter("Content", p.Content);
            // The trace reads the procedure name back from the command text and shortens both keys
            // with To7String.
            TraceSQL(db, "M4265-05: CUBE procedure [" + db.Command.CommandText + "] (" + anchorkey.To7String() + ", " + attachmentkey.To7String() + ") ...");
            result = ReadRecords(db).OfType<AttachResult>().TheOneAndOnly();
            return result;
        }

        /// <summary>
        /// Grants each listed user a privilege on the attachment, one CUBE_P_AttachmentAccessSet
        /// call per entry. A null list or null entries does nothing.
        /// </summary>
        private void AttachAccessControl(DbCommandContext db, Byte[] attachmentkey, AttachmentAccessControl acl, DateTime timestamp)
        {
            if (null != acl && null != acl.Entries)
            {
                foreach (var entry in acl.Entries)
                {
                    db.PrepareProcedure("CUBE_P_AttachmentAccessSet");
                    // UserName here is the entry's user, not the caller, unlike most calls in this
                    // class.
                    db.AddParameter("UserName", entry.UserName);
                    db.AddDateTimeParameter("Timestamp", timestamp);
                    db.AddParameter("AttachmentKey", attachmentkey);
                    db.AddParameter("Privilege", (int)entry.Privilege);
                    TraceSQL(db, "M4363-25: CUBE procedure [CUBE_P_AttachmentAccessSet]");
                    ReadRecords(db);
                }
            }
        }

        /// <summary>
        /// Looks up who should be told about a new attachment and passes the recipients, keyed by
        /// the anchor, to the notification sink.
        /// </summary>
        private void AttachReadNotifications(DbCommandContext db, byte[] anchorkey, byte[] attachmentkey, DateTime timestamp)
        {
            var indication = new NotificationIndication();
            indication.AnchorKey = anchorkey;
            PrepareProcedure(db, "CUBE_P_AttachmentNotifyRead", timestamp, "read-notifications");
            db.AddParameter("AttachmentKey", attachmentkey);
            TraceSQL(db, "M4552-08: CUBE procedure [CUBE_P_AttachmentNotifyRead] ...");
            indication.Recipients = ReadRecords(db).OfType<NotificationRecipient>().ToList();
            Trace(false, "U4922-05: CUBE notify " + anchorkey.To20String() + " with " + indication.Recipients.Count + " recipients:", indication.Recipients.ToDebugString());
            // The notification is sent even when the recipient list is empty, and before the
            // surrounding transaction commits. A missing sink skips the send.
            NotifySink?.SendNotification(indication);
        }

        /// <summary>
        /// Fetches at most maxcount jobs after the given time, which defaults to 1. The returned
        /// collection carries the timestamp used for the fetch.
        /// </summary>
        public JobStatusCollection JobFetch(DateTime after, int maxcount = 1)
        {
            // A default after value is replaced by a fixed early date, so the first fetch covers
            // all older jobs.
            after = default(DateTime) == after ? DateTime.Parse("2000-01-01") : after;
            var result = new JobStatusCollection();
            result.Timestamp = UniqueTimeSource.GetUniqueTime();
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_JobFetch");
                db.AddDateTimeParameter("Timestamp", result.Timestamp);
                db.AddDateTimeParameter("After", after);
                db.AddParameter("MaxCount", maxcount);
                TraceSQL(db, "M4453-08: CUBE procedure [CUBE_P_JobFetch]");
                result.Jobs = ReadRecords(db).OfType<JobStatus>().ToList();
            }
            return result;
        }

        /// <summary>
        /// Records how a job ended.
        /// </summary>
        public void JobReport(JobResult jobresult)
        {
            var now = UniqueTimeSource.GetUniqueTime();
            // Any non-null error message, even an empty one, marks the job as an error. Otherwise
            // it is a success.
            var disposition = null != jobresult.ErrorMessage ? JobDisposition.Error : JobDisposition.Success;
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_JobReport");
                db.AddDateTimeParameter("Timestamp", now);
                db.AddParameter("JobID", jobresult.JobID);
                db.AddParameter("Disposition", disposition);
                db.AddParameter("ErrorMessage", jobresult.ErrorMessage);
                TraceSQL(db, "M4454-06: CUBE procedure [CUBE_P_JobReport]");
                ReadRecords(db);
            }
        }

        /// <summary>
        /// Queues a job of the given type for a subject, with its parameters already encoded by
        /// JobParameters.
        /// </summary>
        public void JobSchedule(JobParameters parameters)
        {
            using (var db = OpenDatabase())
            {
                var now = UniqueTimeSource.GetUniqueTime();
                db.PrepareProcedure("CUBE_P_JobSchedule");
                db.AddDateTimeParameter("Timestamp", now);
                db.AddParameter("JobType", parameters.JobType);
                db.AddParameter("SubjectID", parameters.SubjectID);
                db.AddParameter("JobParameters", parameters.EncodedParameters);
                TraceSQL(db, "M4715-07: CUBE procedure [CUBE_P_JobSchedule]:");
                ReadRecords(db);
            }
        }

        /// <summary>
        /// Registers a backup through the "setup" action and expects exactly one BackupStatus,
        /// obtained through TheOneAndOnly.
        /// </summary>
        public BackupStatus BackupSetup(BackupParameters parameters)
        {
            BackupStatus result;
            using (var db = OpenDatabase())
            {
                var timestamp = parameters.Timestamp;
                // A backup without a timestamp gets the current unique time. A given timestamp is
                // used unchanged.
                timestamp = default(DateTime) == timestamp ? UniqueTimeSource.GetUniqueTime() : timestamp;
                db.PrepareProcedure("CUBE_P_BackupControl");
                db.AddParameter("Action", "setup");
                db.AddDateTimeParameter("Timestamp", timestamp);
                db.AddParameter("BackupLabel", parameters.BackupLabel);
                db.AddParameter("MediaURI", parameters.MediaURI);
                db.AddParameter("Disposition", (int)parameters.Disposition);
                result = ReadRecords(db).OfType<BackupStatus>().TheOneAndOnly();
                // The trace comes after the read so that it can include the returned status.
                TraceSQL(db, ShowBackup, "M4715-01: CUBE procedure [CUBE_P_BackupControl] setup:", null, result.ToDebugString());
            }
            return result;
        }

        /// <summary>
        /// Returns every backup status from the "listing" action. No timestamp is bound.
        /// </summary>
        public IEnumerable<BackupStatus> BackupListing()
        {
            using (var db = OpenDatabase())
            {
                var now = UniqueTimeSource.GetUniqueTime();
                db.PrepareProcedure("CUBE_P_BackupControl");
                db.AddParameter("Action", "listing");
                TraceSQL(db, ShowBackup, "M4715-01: CUBE procedure [CUBE_P_BackupControl] listing:");
                return ReadRecords(db).OfType<BackupStatus>().ToList();
            }
        }

        /// <summary>
        /// Looks a backup up by ID or label, both optional. Returns the first status row, or null
        /// when there is none.
        /// </summary>
        public BackupStatus BackupInquiry(int? backupid = null, string backuplabel = null)
        {
            BackupStatus result;
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_BackupControl");
                db.AddParameter("Action", "inquiry");
                db.AddParameter("BackupID", backupid);
                db.AddParameter("BackupLabel", backuplabel);
                result = ReadRecords(db).OfType<BackupStatus>().FirstOrDefault();
                TraceSQL(db, ShowBackup, "M4715-08: CUBE procedure [CUBE_P_BackupControl] inquiry:", null, result.ToDebugString());
            }
            return result;
        }

        /// <summary>
        /// Reports a backup's final disposition. An exception is reduced with ToSummaryString into
        /// ErrorMessage, and it is null when no error is given.
        /// </summary>
        public void BackupReport(int backupid, BackupDisposition disposition, Exception error = null)
        {
            using (var db = OpenDatabase())
            {
                var now = UniqueTimeSource.GetUniqueTime();
                db.PrepareProcedure("CUBE_P_BackupControl");
                db.AddParameter("Action", "report");
                db.AddDateTimeParameter("Timestamp", now);
                db.AddParameter("BackupID", backupid);
                db.AddParameter("Disposition", disposition);
                db.AddParameter("ErrorMessage", error?.ToSummaryString());
                TraceSQL(db, ShowBackup, "M4715-09: CUBE procedure [CUBE_P_BackupControl] report:");
                ReadRecords(db);
            }
        }

        /// <summary>
        /// Runs CUBE_P_SUBSCRIBE once per stream key with the given action, and collects all
        /// returned records unfiltered. A null key set or null keys gives an empty list.
        /// </summary>
        private IEnumerable<object> SubscribeStreamKeys(DbCommandContext db, StreamKeySet keyset, string action, DateTime timestamp)
        {
            var result = new List<object>();
            var streamkeys = keyset?.StreamKeys;
            if (null != streamkeys)
            {
                foreach (var streamkey in streamkeys)
                {
                    PrepareProcedure(db, "CUBE_P_SUBSCRIBE", timestamp, action);
                    db.AddParameter("AnchorKey", streamkey);
                    result.AddRange(ReadRecords(db));
                }
            }
            return result;
        }

        /// <summary>
        /// Starts a procedure call with the parameters most procedures share: the caller's name and
        /// the timestamp. Action is added only when it is not null.
        /// </summary>
        private void PrepareProcedure(DbCommandContext db, string spname, DateTime timestamp, string action = null)
        {
            db.PrepareProcedure(spname);
            db.AddParameter("UserName", UserName);
            db.AddDateTimeParameter("Timestamp", timestamp);
            if (action != null)
            {
                db.AddParameter("Action", action);
            }
        }

        /// <summary>
        /// The key identifier and the timestamp in base 36 are joined with a colon. The result is
        /// hashed with SHA-256 and encoded in Base32, so the same key and time always give the same
        /// identifier.
        /// </summary>
        private String ComputeSessionIdentifier(DateTime timestamp, String keyid)
        {
            return new[] { keyid, timestamp.EncodeBase36() }.ToSeparatorList(":").ToSHA256().ToBase32();
        }

        /// <summary>
        /// Maps an access-control request to permission levels. An explicit permission other than
        /// None is returned as it is. With None, the privilege is expanded instead: AddClients and
        /// AddGroups each yield two levels, and Unspecified, or any privilege not listed, yields
        /// none.
        /// </summary>
        private IEnumerable<PermissionLevel> TranslateAccessControl(AccessPrivilege privilege, PermissionLevel permission)
        {
            if (PermissionLevel.None == permission)
            {
                switch (privilege)
                {
                    case AccessPrivilege.Read:
                        yield return PermissionLevel.Read;
                        break;
                    case AccessPrivilege.Write:
                        yield return PermissionLevel.Write;
                        break;
                    case AccessPrivilege.AddClients:
                        yield return PermissionLevel.AddClients;
                        yield return PermissionLevel.AddHostedUsers;
                        break;
                    case AccessPrivilege.AddGroups:
                        yield return PermissionLevel.AddGroups;
                        yield return PermissionLevel.AddGroupMembers;
                        break;
                    case AccessPrivilege.Administrator:
                        yield return PermissionLevel.Administrator;
                        break;
                    case AccessPrivilege.Unspecified:
                        break;
                }
            }
            else
            {
                yield return permission;
            }
        }
    }
}
