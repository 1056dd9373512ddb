/*
 * Stores and reads CUBE consensus state (network nodes, master lists, attachments, synchronization
 * and refresh data, replication status) through stored procedures. Each public method opens a
 * DbCommandContext with CreateProcedureCall or OpenDatabase, binds parameters, traces the call and
 * then runs it, either without results or by reading rows. In those rows the first column is a
 * RecordIdentifier that decides how the remaining columns are read. CaptureMasterList is the one
 * multi-step write: it stores the master list inside a transaction, then reuses the same context
 * to store its attachments before committing. Database failures in the capture and attachment-read
 * paths are logged and rethrown as DatabaseAccessorException through ConvertException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Consensus.Exceptions;
using BRIVOTEC.Security;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Security.Data;
using DRATAVEL.Data;
using DRATAVEL.SQL;
using Common;
using Common.Data;
using DRATAVEL.Serialization;
using DRATAVEL.Security;
using DRATAVEL;
using DRATAVEL.Network;


namespace BRIVOTEC.Consensus.Database
{
    /// <summary>
    /// <b>CUBE consensus database accessor.</b>
    /// <para/>
    /// </summary>
    class BRIVOTECDatabaseAccessor : DRATAVELDatabaseAccessor, IBRIVOTECDA, IDRATAVELDA
    {
        // consensus database record identifiers
        protected enum RecordIdentifier
        {
            /// <summary>
            /// Values read from the first column of every result row, which the read loops below
            /// switch on; a row whose value is not expected at that point either makes the method
            /// throw or is skipped, depending on the method.
            /// </summary>
            ConsensusKeyRecord = 1,
            LastMasterListRecord = 2,
            MasterListRecord = 3,
            SynchronizationRecord = 4,
            RefreshRecord = 5,
            MasterCaptureRecord = 6,
            AttachmentRecord = 7,
            NetworkNodeRecord = 8,
            RoutingRecord = 9,
            ContingentMember = 10,
            AttachResult = 101

        } // end of enum

        public String ConnectionString { get; set; }
        public String Tag { get; set; }
        /// <summary>
        /// With Tag "A" this gives "BRIVOTECDatabaseAccessor(A)"; with a null Tag the null string
        /// adds nothing and only the type name remains.
        /// </summary>
        public override string ToString() => GetType().Name + (Tag == null ? null : "(" + Tag + ")");

        protected virtual Boolean Verbose => false;
        /// <summary>
        /// Procedure tracing is on when the inherited ShowSQL flag is set or when class tracing is
        /// enabled for BRIVOTECDatabaseSQLTraceFlag.
        /// </summary>
        protected virtual Boolean ShowSP => ShowSQL || ClassTrace.IsTraceEnabled(typeof(BRIVOTECDatabaseSQLTraceFlag));

        /// <summary>
        /// 
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="ticket"></param>
        /// <param name="notifysink"></param>
        public BRIVOTECDatabaseAccessor(Func<IDbConnection> factory, IAuthorizationTicket ticket, INotificationManager notifysink = null) : base(factory, ticket, notifysink)
        {
        } // end of <ctor>


        /// <summary>
        /// Passing always as true forces the trace entry even when ShowSP is off; the attachment
        /// capture loop uses this for each attachment it stores.
        /// </summary>
        protected void TraceProcedureCall(DbCommandContext db, Boolean always = false)
        {
            Trace(always || ShowSP, "M4077-05: CUBE procedure [" + db.Command.CommandText + "] ...", db.ToDebugString());
        } // enf of TraceProcedureCall()

        /// <summary>
        /// Returns no schema host here; it is virtual so a derived accessor can supply one.
        /// </summary>
        public virtual ISqlSchemaHost GetSchemaHost()
        {
            return null;
        } // end of GetSchemaHost()

        /// <summary>
        /// Registers a node with its network name, key identifier and encoded public key, and
        /// returns the record id that the procedure reports for it.
        /// </summary>
        public int OpenNode(NetworkAddress address, string networkname, String keyid, Byte[] publickeyencoded, String contingent = null)
        {
            Int32 record_id = 0;
            using (DbCommandContext db = CreateProcedureCall(@"CUBE_P_NodeOpen"))
            {
                {
                    // A null contingent is passed as the parameter value just as it stands.
                    db.AddParameter(@"Contingent", contingent);
                    db.AddParameter(@"NetworkName", networkname);
                    db.AddParameter(@"PublicKeyEncoded", publickeyencoded);
                    db.AddParameter(@"KeyIdentifier", keyid);

                    db.AddParameter(@"LNA", address.BAddress);

                    TraceProcedureCall(db);

                    using (var reader = db.Command.ExecuteReader())
                    {
                        // Only the first row is inspected; any later rows or result sets are
                        // ignored.
                        if (reader.Read())
                        {
                            var rec_id = (RecordIdentifier)reader.GetInt32(0);
                            if (rec_id == RecordIdentifier.NetworkNodeRecord)
                            {
                                record_id = reader.GetInt32(1);
                            }
                        }
                    }
                }
            }
            // Stays 0 when no row came back or the first row was not a NetworkNodeRecord, so
            // either case is reported as a failed open.
            if (record_id == 0)
                throw new ArgumentException("E4057-12: open node unsuccessful.");
            return record_id;
        } // end of OpenNode()

        /// <returns>
        /// A <see cref="ConsensusNodeSetupData"/> which can be used to set up
        /// a new value for the <see cref="ICubeManager.MyNode"/> member.
        /// </returns>
        public ConsensusNodeSetupData LoadNode(
            NetworkAddress affected,
            Action<ConsensusKeySetupData> registerkey,
            Action<ContingentMemberSetupData> registermember = null)
        {
            // Fills the node data from the rows of CUBE_P_NodeLoad and hands each consensus key
            // and contingent member to the caller's callbacks as it is read.
            var cns_data = new ConsensusNodeSetupData();

            using (var db = CreateProcedureCall(@"CUBE_P_NodeLoad"))
            {
                TraceProcedureCall(db);
                db.AddParameter("LNA", affected.BAddress);

                using (var reader = db.Command.ExecuteReader())
                {
                    // The do/while over NextResult walks every result set the procedure returns,
                    // not just the first.
                    do
                    {
                        while (reader.Read())
                        {
                            var rec_id = (RecordIdentifier)reader.GetInt32(0);
                            switch (rec_id)
                            {
                                case RecordIdentifier.ConsensusKeyRecord:
                                    // registerkey is called without a null check, so callers must
                                    // supply it; registermember below is optional.
                                    registerkey(ReadConsensusKeyRecord(reader));
                                    break; // end of consensus key 

                                case RecordIdentifier.LastMasterListRecord:
                                    cns_data.LastRTS = ReadDateTime(reader, 1);
                                    break;

                                case RecordIdentifier.RoutingRecord:
                                    cns_data.RoutingVersion = reader.ReadInt64(1, true);
                                    cns_data.NumberOfKeys = reader.ReadInt64(2, true);
                                    break;

                                case RecordIdentifier.ContingentMember:
                                    registermember?.Invoke(ReadContingentMemberRecord(reader));
                                    break;

                                default:
                                    // An unexpected record kind stops the load partway, after
                                    // earlier callbacks have already run for the rows before it.
                                    throw new InvalidOperationException("E3957-05: database record [" + rec_id.ToString() + "] was not accepted.");

                            } // end of switch
                        } // end of while
                    }
                    while (reader.NextResult());
                }
            }
            return cns_data;
        } // end of LoadNode()

        public void ContingentMemberRegister(NetworkAddress activemember, ContingentMemberSetupData data)
        {
            // Stored as the Timestamp of this registration.
            var timestamp = UniqueTimeSource.GetUniqueTime();
            using (var db = CreateProcedureCall(@"CUBE_P_ContingentMemberRegister"))
            {
                db.AddParameter("ActiveMember", activemember.BAddress);
                db.AddDateTimeParameter("Timestamp", timestamp);
                db.AddParameter("AffectedMember", data.LNA.BAddress);
                db.AddParameter("NodeState", (int)data.State);
                db.AddParameter("RoutingVersion", data.RoutingVersion);
                db.AddParameter("NumberOfKeys", data.NumberOfKeys);

                var keyinfo = data.LNA.PublicKey;

                // Without a public key on the address, no key parameters are bound and only the
                // node state, routing and network name are stored.
                if (keyinfo != null)
                {
                    db.AddParameter("KeyIdentifier", keyinfo.KeyIdentifier);

                    // A key in X509EncodedCertificate format is converted by CubeNetSecurityConverter
                    // before storage; a SubjectPublicKey key is stored as it stands.
                    if (keyinfo.Format == CubeNetKeyFormat.X509EncodedCertificate)
                        db.AddParameter("PublicKeyInfo", CubeNetSecurityConverter.GetSubjectPublicKeyInfo(keyinfo.KeyCertificate.RawData));
                    else
                    {
                        // Any format other than X509EncodedCertificate is expected to be
                        // SubjectPublicKey, whose encoded bytes are stored directly.
                        DebugVerifier.Assert(keyinfo.Format == CubeNetKeyFormat.SubjectPublicKey, null);
                        db.AddParameter("PublicKeyInfo", keyinfo.Encoded);
                    }

                    var keydetails = keyinfo.GetPublicKeyDetails();

                    // Algorithm OID and key bit size are bound only when the key can report its
                    // details.
                    if (keydetails != null)
                    {
                        db.AddParameter("AlgorithmOID", keydetails.AlgorithmOID);
                        db.AddParameter("KeyBitSize", keydetails.KeyBitLength);
                    }
                }

                db.AddParameter("NetworkName", data.LNA.NetworkName);

                TraceProcedureCall(db);

                db.Command.ExecuteNonQuery();
                
            } // end of using(db...)
        } // end of ContingentMemberRegister()

        /// <summary>
        /// 
        /// </summary>
        /// <param name="activemember">NetworkAddress for the calling application which will be recorded in the database.</param>
        /// <param name="key"></param>
        /// <param name="registerml"></param>

        public void LoadMasterList(NetworkAddress activemember,
                ConsensusKey key,
                Action<MasterList> registerml)
        {
            // Unlike the node methods, the active member is passed here in its SAddress form
            // rather than BAddress.
            using (var db = CreateProcedureCall(@"CUBE_P_MasterLoad"))
            {
                db.AddParameter("ActiveMember", activemember.SAddress);
                db.AddParameter("ConsensusKey", key.Bytes);

                TraceProcedureCall(db);

                using (var reader = db.Command.ExecuteReader())
                {
                    // Reads only the first result set; each MasterListRecord row is deserialized
                    // and given to registerml in row order.
                    while (reader.Read())
                    {
                        RecordIdentifier rec_id = (RecordIdentifier)reader.GetInt32(0);
                        if (RecordIdentifier.MasterListRecord == rec_id)
                        {
                            // The whole stored content is read at its own length before
                            // deserializing.
                            var content = reader.ReadBinary(1);
                            var masterlist = new MasterListSerializer().Deserialize(content);
                            registerml(masterlist);
                        }
                        else
                        {
                            // Any row other than a master list aborts the load, after earlier
                            // lists have already been registered.
                            throw new InvalidOperationException("E3957-04: database record [" + rec_id.ToString() + "] not accepted.");
                        }
                    } // end of while

                } // end of reader   

            } // end of using (db...)
        } // end of LoadMasterList()

        /// <summary>
        /// Stores a master list, its member roster and any attachments as one transaction, so they
        /// are committed together.
        /// </summary>
        public void CaptureMasterList(NetworkAddress activemember, MasterList masterlist, Int64 routingversion, Int64 numberofkeys)
        {
            var mcrecid = 0;
            try
            {
                // Serialized before the database is touched, so a serialization failure leaves the
                // database unchanged; the same bytes feed both ContentDigest and ContentEncoded.
                var mlencoded = new MasterListSerializer().Serialize(masterlist);
                var capture = Security.TimestampFactory.GetNextTimestamp();

                var consensuskey = masterlist.ConsensusKey;

                using (DbCommandContext db = CreateProcedureCall(@"CUBE_P_MasterCapture"))
                {
                    // The transaction starts before any parameters are bound and is committed only
                    // after the attachments are stored, so an exception skips the commit.
                    db.BeginTransaction();
                    TraceProcedureCall(db);

                    db.AddParameter("ActiveMember", activemember.BAddress);
                    db.AddParameter("CaptureTimestamp", capture);
                    db.AddParameter("ActiveDisposition", masterlist.IndexOf(activemember));
                    db.AddParameter("ConsensusKey", consensuskey.Bytes);
                    db.AddParameter("DigestedText", consensuskey.SKey);
                    db.AddParameter("Sequence", masterlist.Sequence);
                    db.AddParameter("MasterTimestamp", masterlist.Timestamp);
                    db.AddParameter("ContentDigest", mlencoded.ToSHA256());
                    db.AddParameter("ContentEncoded", mlencoded);
                    db.AddParameter("NumberOfAttachments", masterlist.Attachments?.Length ?? 0);
                    db.AddParameter("RoutingVersion", routingversion);
                    db.AddParameter("NumberOfKeys", numberofkeys);

                    // For members A, B and C this binds SAddressList "A;B;C" and, in the loop
                    // below, Member0 = A, Member1 = B and Member2 = C.
                    db.AddParameter("SAddressList", string.Join(";", masterlist.Members.Select(e => e.SAddress)));

                    for (int i = 0; i < masterlist.Members.Length; i++)
                    {
                        db.AddParameter("Member" + i.ToString(), masterlist.Members[i].SAddress);
                    }

                    // Members of the previous list missing from the new one are bound as Looser0,
                    // Looser1 and so on: previous {A, B, D} against new {A, B, C} binds only
                    // Looser0 = D.
                    var prev = masterlist.Previous;
                    if (prev != null)
                    {
                        var loosecount = 0;
                        foreach (var loose in prev.Members)
                        {
                            if (!masterlist.Members.Contains(loose))
                            {
                                db.AddParameter("Looser" + loosecount.ToString(), loose.SAddress);
                                loosecount++;
                            }
                        }
                    }


                    // Reading the rows disposes the reader before the same context is prepared
                    // again for the attachments.
                    using (var reader = db.Command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var rec_id = (RecordIdentifier)reader.GetInt32(0);
                            switch (rec_id)
                            {
                                case RecordIdentifier.MasterCaptureRecord:
                                    // The capture record id links the attachments stored next to
                                    // this master list; it stays 0 if no capture record is
                                    // returned.
                                    mcrecid = reader.GetInt32(1);
                                    break;
                            }

                        } // end of while

                    } // end of reader

                    if ((masterlist.Attachments?.Length ?? 0) != 0)
                    {
                        CaptureAttachments(db, activemember, mcrecid, masterlist.Timestamp, consensuskey, masterlist.Attachments);
                    }


                    db.CommitTransaction();

                } // end of using (db...)
            }
            catch (Exception ex)
            {
                // Any failure, including a failed attachment, is logged and rethrown wrapped, with
                // the original as inner exception.
                throw ConvertException(ex, nameof(CaptureMasterList));
            }
        } // end of CaptureMasterList()


        /// <summary>
        /// Stores attachments that belong to no captured master list: mlid 0 makes the capture use
        /// AttachmentKind 2, and no transaction is opened around them.
        /// </summary>
        public IEnumerable<AttachResult> CaptureAttachments(NetworkAddress affected, ConsensusKey key, DateTime mts, IEnumerable<AttachParameters> attachments)
        {
            IEnumerable<AttachResult> result;
            using (var db = CreateCommand())
            {
                // The results are built in a list by the private overload, so they remain readable
                // after the context is disposed.
                result = CaptureAttachments(db, affected, 0, mts, key, attachments.ToArray());
            }
            return result;
        } // end of CaptureAttachments()


        /// <summary>
        /// Synchronize <see cref="SynchronizationData.LastTimestamp"/> set to the given <paramref name="afterts"/> and
        ///  <see cref="SynchronizationData.LostConsensusKeys"/> will not be null, but empty.
        /// </summary>
        /// <param name="afterts"><c>MasterList</c> timestamp to use as vantage point and
        /// to be reflected in <c>SynchonizationData.RTimestamp</c></param>
        /// <param name="activemember"></param>
        /// <param name="requestingmember"></param>
        /// <returns><c>SynchronizationData</c></returns>
        public SynchronizationData Synchronize(NetworkAddress activemember, NetworkAddress requestingmember, DateTime afterts)
        {
            // A default afterts is replaced with a fixed earlier timestamp, so the procedure
            // always receives a real date.
            if (afterts == default(DateTime))
                afterts = DateTime.Parse("2011-11-01");

            // Starts at afterts and only moves forward: with afterts 10:00 and rows at 09:00 and
            // 11:00, the result is 11:00.
            DateTime result_ts = afterts;

            var consensuskeylist = new List<ConsensusKey>();

            using (var db = CreateProcedureCall(@"CUBE_P_NodeSynchronize"))
            {
                db.AddParameter("ActiveMember", activemember.SAddress);
                db.AddParameter("RequestingMember", requestingmember.SAddress);
                db.AddParameter("LastMasterListTimestamp", afterts);

                TraceProcedureCall(db);

                using (var reader = db.Command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var rec_id = (RecordIdentifier)reader.GetInt32(0);
                        // Rows of any other kind are skipped silently here, unlike the load
                        // methods, which throw.
                        if (rec_id == RecordIdentifier.SynchronizationRecord)
                        {
                            consensuskeylist.Add(GetConsensusKey(reader, 1));
                            var rts = reader.GetDateTime(2);
                            // The maximum is taken on ticks and the result is marked UTC; if no
                            // rows come back, afterts is returned as it was passed in.
                            result_ts = new DateTime(Math.Max(result_ts.Ticks, rts.Ticks), DateTimeKind.Utc);

                        } // end of if

                    } // end of while

                } // end of reader

            } // end of using (db...)

            var sync_data = new SynchronizationData();
            // An empty array, not null, when no keys were lost.
            sync_data.LostConsensusKeys = consensuskeylist.ToArray();
            sync_data.LastTimestamp = result_ts;

            return sync_data;
        } // end of Synchronize()

        /// <summary>
        /// 
        /// </summary>
        /// <param name="affected"></param>
        /// <param name="key"></param>
        public void LooseMasterList(NetworkAddress affected, ConsensusKey key)
        {
            // Sent as CaptureTS to mark when the master list for this key was let go.
            var searchstamp = UniqueTimeSource.GetUniqueTime();

            using (var db = CreateProcedureCall(@"CUBE_P_MasterLoose"))
            {
                db.AddParameter("ActiveMember", affected.BAddress);
                db.AddParameter("ConsensusKey", key.Bytes);
                db.AddParameter("CaptureTS", searchstamp);

                TraceProcedureCall(db);

                db.Command.ExecuteNonQuery();

            } // end of using (db...)
        } // end of LooseMasterList()

        /// <summary>
        /// Finds all <c>ConsensusKeys</c> who for which the <c>MasterList.Members</c>
        ///  array contains the given <paramref name="affected"/>.
        /// </summary>
        /// <param name="affected"><c>NetworkAddress</c> to search for in the <c>Members</c> arrays.</param>
        /// <returns><c>RefreshData</c> which may be empty.</returns>
        public RefreshData ReadRefresh(NetworkAddress affected)
        {
            // Sent as CallTimestamp, and the result count is capped at 1 by the
            // MaximumNumberOfResults parameter.
            var search_ts = UniqueTimeSource.GetUniqueTime();
            // Keys are gathered in a set, so a key is added once for each distinct value the set's
            // equality sees.
            var key_set = new HashSet<ConsensusKey>();

            using (var db = CreateProcedureCall(@"CUBE_P_MasterRefresh"))
            {
                db.AddParameter("Affected", affected.SAddress);
                db.AddParameter("CallTimestamp", search_ts);
                db.AddParameter("MaximumNumberOfResults", 1);

                TraceProcedureCall(db);

                using (var reader = db.Command.ExecuteReader())
                {
                    do
                    {
                        while (reader.Read())
                        {
                            var rec_id = (RecordIdentifier)reader.GetInt32(0);
                            switch (rec_id)
                            {
                                case RecordIdentifier.RefreshRecord:
                                    key_set.Add(GetConsensusKey(reader, 1));
                                    break;

                                default:
                                    // Any row other than a RefreshRecord aborts the whole refresh
                                    // with an exception.
                                    throw new InvalidOperationException("E3960-05: record " + rec_id.ToString() + " was not accepted.");
                            }
                        } // end of while
                    }
                    while (reader.NextResult());

                } // end of reader
            } // end of using


            return new RefreshData() { Keys = key_set.ToArray() };
        } // end of ReadRefresh()


        public IEnumerable<AttachResult> ReadAttachments(NetworkAddress affected, ConsensusKey key, QueryParameters parameters)
        {
            var search_ts = UniqueTimeSource.GetUniqueTime();
            List<AttachResult> results;
            try
            {
                // A Fetch of zero or less falls back to 7; a positive value is passed unchanged.
                var fetch = parameters.Fetch <= 0 ? 7 : parameters.Fetch;
                using (var db = CreateProcedureCall(@"CUBE_P_AttachmentRead"))
                {
                    db.AddParameter("UserName", "consensus");
                    db.AddDateTimeParameter("Timestamp", search_ts);
                    db.AddParameter("ActiveMember", affected.SAddress);
                    db.AddParameter("ConsensusKey", key.Bytes);
                    // The consensus key is sent both as raw bytes and in its 20-character text
                    // form.
                    db.AddParameter("ConsensusKey20", DigestFormatter.To20String(key.Bytes));
                    db.AddDateTimeParameter("NotBefore", parameters.After);
                    db.AddDateTimeParameter("NotAfter", parameters.Before);
                    db.AddParameter("Fetch", fetch);
                    db.AddParameter("ContentType", parameters.ContentType);
                    db.AddParameter("Direction", (int)parameters.Direction);

                    TraceProcedureCall(db);

                    // ToList reads all records while the context is still open; rows that are not
                    // AttachResult are dropped by OfType.
                    results = ReadRecords(db).OfType<AttachResult>().ToList();
                } // end of using (db...)

            }
            catch (Exception ex)
            {

                throw ConvertException(ex, nameof(ReadAttachments));
            }
            return results;
        } // end of ReadAttachments()

        /// <summary>
        /// Reads the replication status of one consensus key, looked up as entity kind "anchor".
        /// </summary>
        public ConsensusReplicationStatus ReplicationStatus(byte[] consensuskey)
        {
            ConsensusReplicationStatus result;
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("CUBE_P_ReplicationStatus");
                db.AddParameter("EntityKind", "anchor");
                db.AddParameter("EntityKey", consensuskey);
                TraceProcedureCall(db);

                result = ReadRecords(db).OfType<ConsensusReplicationStatus>().FirstOrDefault();
                // When no status record comes back, an empty status object is returned, so the
                // result is never null.
                result = result ?? new ConsensusReplicationStatus();
            }
            return result;
        }

        #region =  utilities... =

        /// <summary>
        /// Reads all fields, Must correspond to the 
        /// stored procedure CUBE_P_NodeLoad.
        /// </summary>
        /// <param name="reader"></param>
        private ConsensusKeySetupData ReadConsensusKeyRecord(IDataReader reader)
        {
            // Columns 1, 3 and 4 are read (key bytes, master timestamp, disposition); column 2 is
            // not used.
            var key_data = reader.ReadBinary(1);
            var consensus_key = ConsensusKeyFactory.FromBytes(key_data);

            var cc_data = new ConsensusKeySetupData();
            cc_data.Key = consensus_key;

            cc_data.MasterTS = ReadDateTime(reader, 3);
            cc_data.Disposition = reader.GetInt32(4);

            return cc_data;
        } // end of subroutine ReadConsensusKeyRecord()


        /// <summary>
        /// Reads all fields, Must correspond to the 
        /// stored procedure CUBE_P_AttachmentRead.
        /// </summary>
        /// <param name="reader"></param>
        private AttachmentInformation ReadAttachmentRecord(IDataReader reader)
        {
            var attachment = new AttachmentInformation();

            attachment.MasterTimestamp = ReadDateTime(reader, 1);
            attachment.Position = reader.GetInt32(2);
            attachment.ContentType = reader.GetString(3);
            // A NULL index column becomes a null Index instead of throwing.
            attachment.Index = reader.IsDBNull(4) ? null : reader.GetString(4);
            attachment.Content = reader.ReadBinary(5);
            attachment.MasterSequence = reader.GetInt64(6);

            // The digest is copied into a fixed 32-byte buffer; if the column holds fewer bytes,
            // the remaining bytes stay zero.
            var dgvalue = new Byte[32];
            reader.GetBytes(7, 0, dgvalue, 0, dgvalue.Length);
            attachment.AttachmentDigest = dgvalue;

            return attachment;
        } // end if function ReadAttachmentRecord()


        private ContingentMemberSetupData ReadContingentMemberRecord(IDataReader reader)
        {
            var data = new ContingentMemberSetupData();

            // Columns 1 to 9 map one-to-one onto the setup data, starting with the address rebuilt
            // from its stored bytes.
            data.LNA = NetworkAddressManager.LoadAddress(reader.ReadBinary(1));
            data.State = (ContingentNodeState)reader.ReadInt32(2);
            data.LastModified = ReadDateTime(reader, 3);
            data.RoutingVersion = reader.ReadInt64(4, true);
            data.NumberOfKeys = reader.ReadInt64(5, true);
            data.SubjectPublicKeyInfo = reader.ReadBinary(6, true);
            data.NetworkName = reader.ReadString(7, true);
            data.AlgorithmOID = reader.ReadString(8, true);
            data.KeyBitSize = reader.ReadInt32(9, true);

            return data;
        } // end of ReadContingentMemberRecord()


        /// <summary>
        /// Relabels the stored value as UTC without shifting it: 12:00 with an unspecified kind
        /// becomes 12:00 UTC.
        /// </summary>
        private DateTime ReadDateTime(IDataReader reader, int colindex)
        {
            var ts = reader.GetDateTime(colindex);
            ts = new DateTime(ts.Ticks, DateTimeKind.Utc);
            return ts;
        } // end of


        /// <summary>
        /// Factory method to create a database context.
        /// </summary>
        /// <returns>Created context.</returns>
        protected DbCommandContext CreateCommand()
        {
            return new DbCommandContext(GetConnection(), true);
        }

        /// <summary>
        /// Returns a context already set up for the named stored procedure, ready for parameters.
        /// </summary>
        protected DbCommandContext CreateProcedureCall(string procname)
        {
            var command = CreateCommand();
            command.PrepareProcedure(procname);
            return command;
        }

        /// <summary>
        /// Reads exactly 32 bytes from the column into the buffer before the key is built from
        /// them.
        /// </summary>
        private ConsensusKey GetConsensusKey(IDataReader reader, int colid)
        {
            var key_value = new Byte[32];
            reader.GetBytes(colid, 0, key_value, 0, key_value.Length);
            var consensus_key = ConsensusKeyFactory.FromBytes(key_value);
            return consensus_key;
        } // end of GetConsensusKey()


        /// <summary>
        /// Derives an attachment's key from the consensus key bytes plus its content key, content
        /// type and index.
        /// </summary>
        private Byte[] ComputeAttachmentDigest(ConsensusKey key, AttachParameters radical)
        {
            return AttachmentSerializer.ComputeAttachmentKey(key.Bytes, radical.ContentKey, radical.ContentType, radical.Index);
        } // end of ComputeAttachmentDigest()


        /// <summary>
        /// Binds every parameter once, then changes only the values for each attachment, running
        /// the procedure once per item.
        /// </summary>
        private IEnumerable<AttachResult> CaptureAttachments(DbCommandContext db,
            NetworkAddress affected, Int32 mlid, DateTime masterts,
            ConsensusKey key, AttachParameters[] attachments)
        {
            var result = new List<AttachResult>();

            // Re-prepares the given context for attachment capture; inside CaptureMasterList this
            // still runs within the open transaction.
            db.PrepareProcedure("CUBE_P_AttachmentCapture");
            db.AddParameter("UserName", "consensus");
            var tsstamp = db.AddDateTimeParameter("Timestamp", default(DateTime));
            db.AddParameter("MLID", mlid);
            db.AddParameter("Affected", affected.BAddress);
            db.AddParameter("MasterTimestamp", masterts);
            // mlid 0 marks attachments with no master list (kind 2); a captured master list id
            // gives kind 1.
            db.AddParameter("AttachmentKind", mlid == 0 ? 2 : 1);
            db.AddParameter("ConsensusKey", key.Bytes);
            var p_position = db.AddParameter("Position", null);
            var p_contenttype = db.AddParameter("ContentType", null);
            var p_index = db.AddParameter("Index", null);
            var p_itemkey = db.AddParameter("AttachmentKey", null);
            var p_data = db.AddParameter("Content", null);
            var p_contentkey = db.AddParameter("ContentKey", null);

            for (int i = 0; i < attachments.Length; i++)
            {
                var radical = attachments[i];
                var attkey = ComputeAttachmentDigest(key, radical);

                // Position is the attachment's index in the array, so the first attachment is
                // stored at 0.
                p_position.Value = i;
                p_contenttype.Value = radical.ContentType;
                // A null index is sent as DBNull so the parameter keeps a database null value.
                p_index.Value = radical.Index ?? (Object)DBNull.Value;
                p_data.Value = radical.Content;
                p_itemkey.Value = attkey;
                // Each attachment gets its own unique timestamp, not one shared by the whole
                // batch.
                tsstamp.Value = UniqueTimeSource.GetUniqueTime();
                p_contentkey.Value = radical.ContentKey;

                TraceProcedureCall(db, true);

                // The records each call returns are read at once, before the next iteration
                // changes the parameter values.
                result.AddRange(ReadRecords(db).OfType<AttachResult>());

            }
            return result;
        } // end of CaptureAttachments()


        /// <summary>
        /// Performs standard conversion for database exceptions.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="methodname"></param>
        /// <returns></returns>
        private Exception ConvertException(Exception ex, string methodname)
        {
            // Logs the failure with the method name and message, then returns the wrapped
            // exception for the caller to throw.
            Warning(true, "W4069-14: method [" + methodname + "] failed: " + ex.Message, ex);
            Exception exi = new DatabaseAccessorException("W4069-14: database method [" + methodname + "] failed.", ex);
            return exi;
        }
        #endregion

    } // end of internal class DatabaseAccessor : IBRIVOTECDA
} // end of namespace 
