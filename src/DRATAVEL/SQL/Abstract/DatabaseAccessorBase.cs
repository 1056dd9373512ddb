using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;
using Common.Data;
using Common.Data.Mappings;

using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Exceptions;
using DRATAVEL.Replication.Data;
using DRATAVEL.Security;

using global::Security.Context;
using RetentionDisposition = Cube.Interface.Bulk.RetentionDisposition;

namespace DRATAVEL.SQL.Abstract
{
  /// <summary>
  /// Represents a database co-operating layer.
  /// </summary>
  public abstract class DatabaseAccessorBase : IDatabaseConnectionSource
  {
    /// <summary>
    /// Gets the connection factory.
    /// </summary>
    private Func<IDbConnection> ConnectionFactory { get; }

    /// <summary>
    /// Gets the SQL trace enabled flag.
    /// </summary>
    protected virtual bool ShowSQL => ClassTrace.IsTraceEnabled(typeof(DRATAVELDatabaseSQLTraceFlag));

    /// <summary>
    /// Gets the instance as string.
    /// </summary>
    /// <returns>Returns the class name.</returns>
    public override string ToString() => GetType().Name;

    /// <summary>
    /// Will trace a message if condition evaluates positively.
    /// </summary>
    /// <param name="condition">A condition.</param>
    /// <param name="message">Message.</param>
    /// <param name="data">A data set.</param>
    protected void Trace(bool condition, string message, params object[] data)
    {
      if (condition)
      {
        // The short overload always logs at Information severity.
        Trace(true, LogSeverity.Information, message, data);
      }
    }

    /// <summary>
    /// Will trace a message if condition evaluates positively.
    /// </summary>
    /// <param name="condition">A condition.</param>
    /// <param name="severity">The message severity.</param>
    /// <param name="message">Message.</param>
    /// <param name="data">A data set.</param>
    protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
    {
      if (condition)
      {
        Log.Create(severity)
          .WithHeader("[{0,-30}] {1}", this, message)
          .WithData(data)
          .Submit();
      }
    }

    /// <summary>
    /// Will trace a message if condition evaluates positively.
    /// </summary>
    /// <param name="db">Command/context.</param>
    /// <param name="message">Message.</param>
    /// <param name="error">An exception to report.</param>
    /// <param name="data">A data set.</param>
    protected void TraceSQL(DbCommandContext db, string message, Exception error = null, params object[] data)
    {
      TraceSQL(db, false, message, error, data);
    }

    /// <summary>
    /// Will trace a message if condition evaluates positively.
    /// </summary>
    /// <param name="db">Command/context.</param>
    /// <param name="condition">A condition.</param>
    /// <param name="message">Message.</param>
    /// <param name="error">An exception to report.</param>
    /// <param name="data">A data set.</param>
    protected void TraceSQL(DbCommandContext db, bool condition, string message, Exception error = null, params object[] data)
    {
      // Errors are always logged, whatever the condition or trace flag says.
      if (condition || ShowSQL || error != null)
      {
        TraceSQLAlways(db, message, error, data);
      }
    }

    /// <summary>
    /// Will trace a message if condition evaluates positively.
    /// </summary>
    /// <param name="db">Command/context.</param>
    /// <param name="message">Message.</param>
    /// <param name="error">An exception to report.</param>
    /// <param name="data">A data set.</param>
    protected void TraceSQLAlways(DbCommandContext db, string message, Exception error = null, params object[] data)
    {
      // The logged data always starts with the command's debug text and the error, which is null
      // on success, followed by the caller's data.
      object[] parameters = new object[] { db.ToDebugString(), error }.Concat(data).ToArray();
      LogSeverity severity = error == null ? LogSeverity.Information : LogSeverity.Error;
      Trace(true, severity, message, parameters);
    }

    /// <summary>
    /// Will report a warning if condition evaluates positively.
    /// </summary>
    /// <param name="condition">A condition.</param>
    /// <param name="message">Message.</param>
    /// <param name="data">A data set.</param>
    protected void Warning(bool condition, string message, params object[] data)
    {
      if (condition)
      {
        Log.CreateWarning()
          .WithHeader("[{0,-30}] {1}", this, message)
          .WithData(data)
          .Submit();
      }
    }

    /// <summary>
    /// Will throw an (application) exception if condition evaluated negatively.
    /// </summary>
    /// <param name="condition">A condition.</param>
    /// <param name="message">Message.</param>
    protected void Check(bool condition, string message)
    {
      if (!condition)
      {
        throw new ApplicationException(message);
      }
    }

    /// <summary>
    /// Initializes a new <see cref="DatabaseAccessorBase"/> instance.
    /// </summary>
    /// <param name="factory">Connection factory.</param>
    public DatabaseAccessorBase(Func<IDbConnection> factory)
    {
      ConnectionFactory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    /// <summary>
    /// Gets a connection per configuration, see also <see cref="ConnectionFactory"/>.
    /// </summary>
    /// <returns>Gets a connection.</returns>
    protected IDbConnection GetConnection() => ConnectionFactory();

    /// <summary>
    /// Will open a connected database context.
    /// </summary>
    /// <returns>Returns a database context.</returns>
    protected DbCommandContext OpenDatabase() => new DbCommandContext(GetConnection(), true);

    /// <summary>
    /// Gets the connection factory.
    /// </summary>
    Func<IDbConnection> IDatabaseConnectionSource.ConnectionFactory => ConnectionFactory;

    /// <summary>
    /// Will register a certificate of interest per key identifier.
    /// </summary>
    /// <param name="cp">The certificate parameters.</param>
    /// <returns>Returns status.</returns>
    public CertificateStatus CertificateRegister(CertificateParameters cp)
    {
      CertificateStatus status = null;
      using (DbCommandContext db = OpenDatabase())
      {
        DateTime timestamp =
          UniqueTimeSource.GetUniqueTime();
        db.PrepareProcedure("CUBE_P_CertificateRegister");
        db.AddDateTimeParameter("Timestamp", timestamp);
        db.AddParameter("KeyIdentifier", cp.KeyIdentifier);
        db.AddParameter("ContentKey", cp.CertificateContentKey);
        db.AddParameter("ContentKey20", DigestFormatter.To20String(cp.CertificateContentKey));
        db.AddParameter("Content", cp.CertificateContent);
        db.AddParameter("CertificateType", cp.CertificateType);
        db.AddParameter("PublicKeyInfo", cp.PublicKeyInfo);
        db.AddParameter("AlgorithmOID", cp.AlgorithmOID);
        db.AddParameter("CommonName", cp.UserName);
        db.AddParameter("KeyBitSize", cp.KeyBitSize);
        db.AddParameter("WantResult", 1);

        TraceSQL(db, "M4365-19: CUBE procedure [CUBE_P_CertificateRegister] ...");
        // The procedure is asked for a result with WantResult; when several status rows come back,
        // only the last CertificateStatus counts, and any error row throws inside ReadRecords.
        status = ReadRecords(db).OfType<CertificateStatus>().LastOrDefault();
      }
      // The connection is disposed before this throw, so a missing status row is reported only
      // after the context is closed.
      return status 
        ?? throw new ApplicationException("E4508-17: certificate status was not received.");
    }

    /// <summary>
    /// Will lookup certificate(s) per signature tree.
    /// </summary>
    /// <param name="signer">Signature base to use.</param>
    /// <returns>Returns lookup result or none.</returns>
    public CertificateData[] CertificateLookup(SignerReference signer)
    {
      List<CertificateData> results = new List<CertificateData>();
      Exception localerror = null;
      using (DbCommandContext db = OpenDatabase())
      {
        try
        {
          db.PrepareProcedure("CUBE_P_CertificateLookup");
          db.AddParameter("UserName", signer.UserName);
          db.AddParameter("KeyIdentifier", signer.KeyIdentifier);
          // The columns are read by position starting at 1; column 0 holds the record type and is
          // ignored here.
          using (IDataReader reader = db.Command.ExecuteReader())
          {
            // Every result set is drained, so rows returned in later sets are included too.
            do
            {
              while (reader.Read())
              {
                results.Add(new CertificateData()
                {
                  CertificateType = reader.ReadString(1),
                  Encoded = reader.ReadBinary(2),
                  UserName = reader.ReadString(3),
                  KeyIdentifier = reader.ReadString(4)
                });
              }
            } while (reader.NextResult());
          }
        }
        catch (Exception error)
        {
          // The error is remembered so that the finally block logs it at Error severity. The
          // finally block logs on both success and failure.
          localerror = error;
          throw error.PreserveStackTrace();
        }
        finally
        {
          TraceSQL(db, "M4509-33: CUBE procedure [CUBE_P_CertificateLookup]", localerror);
        }
      }
      return results.ToArray();
    }

    /// <summary>
    /// Will read records from database command context as record type.
    /// </summary>
    /// <param name="db">The database context, see "PrepareCommand".</param>
    /// <returns>Returns record sets to evaluate, e.g. AttachResult.</returns>
    protected IEnumerable<object> ReadRecords(DbCommandContext db)
    {
      List<object> results =
        new List<object>();
      // The whole reader is buffered into a list before returning, so the reader is closed before
      // callers enumerate the results.
      using (IDataReader reader = db.Command.ExecuteReader())
      {
        do
        {
          while (reader.Read())
          {
            results.Add(ReadRecord(reader));
          }
        } while (reader.NextResult());
      }
      return results;
    }

    /// <summary>
    /// Will read a record from the data reader.
    /// </summary>
    /// <param name="reader">The data reader.</param>
    /// <returns>Returns data result, e.g. AttachResult.</returns>
    /// <exception cref="ArgumentException">
    /// RecordType of first column is not supported.
    /// </exception>
    protected object ReadRecord(IDataReader reader)
    {
      object result;
      // The default value is kept in case reading column 0 throws, so the warning below still has
      // a value to print.
      RecordTypeID recordtype = default(RecordTypeID);
      try
      {
        // Column 0 of every row must hold an integer record type matching RecordTypeID; values
        // without a case here, including ControlMasterListRecord, go to the default branch and
        // throw.
        recordtype = (RecordTypeID)reader.GetInt32(0);
        Trace(false, $"M4364-04: CUBE database record [{recordtype}] ...");
        switch (recordtype)
        {
          case RecordTypeID.AttachResult:
          case RecordTypeID.AttachNotFound:
            result = ReadAttachResult(reader);
            break;
          case RecordTypeID.RetentionStatus:
            result = new RetentionStatus()
            {
              PolicyOwner = reader.ReadString(1),
              StorageGroup = reader.ReadString(2),
              PolicyDisposition = (PolicyDisposition)reader.ReadInt32(3, false),
              RetentionDisposition = (RetentionDisposition)reader.ReadInt32(4, false),
              StartTime = reader.ReadDateTime(5, false)
            };
            break;
          case RecordTypeID.JobStatus:
            result = new JobStatus()
            {
              JobID = reader.ReadInt32(1, false),
              JobType = reader.ReadString(2),
              DueTime = reader.ReadDateTime(3, false),
              JobParameters = reader.ReadString(4, true),
              SubjectID = reader.ReadInt32(5, false)
            };
            break;
          case RecordTypeID.ContentStatus:
            result = ReadTypedRecord(reader, new ContentStatus());
            break;
          case RecordTypeID.ContentBinding:
            result = ReadTypedRecord(reader, new ContentBinding());
            break;
          case RecordTypeID.RepositoryStatus:
            result = new RepositoryStatus()
            {
              Location = reader.ReadString(1, true),
              Owner = reader.ReadString(2, true)
            };
            break;
          case RecordTypeID.RepositoryCertificateStatus:
            result = new RepositoryCertificateStatus()
            {
              Purpose = reader.ReadString(1),
              Certificate = reader.ReadBinary(2)
            };
            break;
          case RecordTypeID.NodeStatus:
            result = ReadTypedRecord(reader, new NodeStatus());
            break;
          case RecordTypeID.StorageStatus:
            result = ReadTypedRecord(reader, new StorageStatus());
            break;
          case RecordTypeID.PolicyStatus:
            result = ReadTypedRecord(reader, new RetentionPolicyStatus());
            break;
          case RecordTypeID.SessionStatus:
            result = new SessionStatus()
            {
              UserName = reader.ReadString(1),
              SessionIdentifier = reader.ReadString(2),
              GeneralAccess = (AccessPrivilege)reader.ReadInt32(3, false),
              AssertedQuota = reader.ReadInt64(4, false),
              ActiveQuota = reader.ReadInt64(5),
              BSUsed = reader.ReadInt64(6),
              BSPurchased = reader.ReadInt64(7)
            };
            break;
          case RecordTypeID.CertificateStatus:
            result = new CertificateStatus()
            {
              CertificateID = reader.ReadInt32(1, false),
              KeyIdentifier = reader.ReadString(2)
            };
            break;
          case RecordTypeID.AuthAccessTokenData:
            result = new AuthTokenData()
            {
              AccessToken = reader.ReadString(1),
              ExpiresIn = reader.ReadInt32(2, false)
            };
            break;
          case RecordTypeID.AuthAuthorizationTicket:
            result = new AuthorizationTicket()
            {
              IsAuthenticated = true,
              UserName = reader.GetString(1),
              SessionIdentifier = reader.GetString(2),
              KeyIdentifier = reader.GetString(3)
            };
            break;
          // An error row is turned into an exception, which stops reading the remaining rows. The
          // status code is optional: it is used only when a third column exists, otherwise the
          // default applies.
          case RecordTypeID.ErrorIndication:
            throw new CubeDatabaseException(
              reader.ReadString(1),
              (ErrorStatusCode)(2 < reader.FieldCount
                ? reader.ReadInt32(2, true, (int)ErrorStatusCode.Default)
                : (int)ErrorStatusCode.Default));
          case RecordTypeID.ReplicationHeader:
            result = ReadTypedRecord(reader, new ReplicationHeader());
            break;
          case RecordTypeID.AnchorReplication:
            result = ReadTypedRecord(reader, new AnchorReplicationRecord());
            break;
          case RecordTypeID.AttachmentReplication:
            result = ReadTypedRecord(reader, new AttachmentReplicationRecord());
            break;
          case RecordTypeID.RetentionReplication:
            result = ReadTypedRecord(reader, new RetentionReplicationRecord());
            break;
          case RecordTypeID.SignatureReplication:
            result = ReadTypedRecord(reader, new SignatureReplicationRecord());
            break;
          case RecordTypeID.PolicyReplication:
            result = ReadTypedRecord(reader, new PolicyReplicationRecord());
            break;
          case RecordTypeID.AccessControlReplication:
            result = ReadTypedRecord(reader, new AccessControlReplicationRecord());
            break;
          case RecordTypeID.ReplicationTrailer:
            result = ReadTypedRecord(reader, new ReplicationTrailer());
            break;
          case RecordTypeID.SubscriptionStatus:
            result = ReadTypedRecord(reader, new SubscriptionStatus());
            break;
          case RecordTypeID.NotificationRecipient:
            result = ReadTypedRecord(reader, new NotificationRecipient());
            break;
          case RecordTypeID.BackupStatus:
            result = ReadTypedRecord(reader, new BackupStatus());
            break;
          case RecordTypeID.ContentContainerStatus:
            result = ReadTypedRecord(reader, new ContentContainerStatus());
            break;
          case RecordTypeID.ConsensusReplicationStatus:
            result = ReadTypedRecord(reader, new ConsensusReplicationStatus());
            break;
          case RecordTypeID.PermissionRecord:
            result = ReadTypedRecord(reader, new PermissionRecord());
            break;
          case RecordTypeID.AccessControlResult:
            result = ReadTypedRecord(reader, new AccessControlResult());
            break;
          case RecordTypeID.GroupMemberResult:
            result = ReadTypedRecord(reader, new GroupMemberResult());
            break;
          case RecordTypeID.VoucherStatus:
            result = ReadTypedRecord(reader, new VoucherStatus());
            break;
          default:
            throw new ArgumentException($"E4265-26: CUBE recordtype [{recordtype}] was not supported.");
        }
      }
      catch (Exception error)
      {
        // Every failure, including an error row from the database, is logged as a warning with the
        // record type before being rethrown.
        Warning(true, 
          $"W4525-17: CUBE database record {recordtype.ToString().SQLIDQuote()} " +
          $"error: {error.Message}", Log.GetStackTrace(), error);
        throw error.PreserveStackTrace();
      }
      return result;
    }

    /// <summary>
    /// Will read attach result.
    /// </summary>
    /// <param name="reader">The data reader.</param>
    /// <returns>Return sresult.</returns>
    protected AttachResult ReadAttachResult(IDataReader reader)
    {
      var result = new AttachResult()
      {
        ContentKey = reader.ReadBinary(1),
        InsertTime = reader.ReadDateTime(2, false),
        UpdateTime = reader.ReadDateTime(3, false),
        ContentType = reader.ReadString(4, false),
        ContentIndex = reader.ReadString(5, false),
        Content = reader.ReadBinary(6, true),
        Disposition = (AttachDisposition)reader.ReadInt32(7, true)
      };
      // Signature columns 8 to 12 are read only when at least 13 columns are present and column 8
      // is not null; otherwise Signatures is left as it is.
      if (13 <= reader.FieldCount && reader.IsDBNull(8) == false)
      {
        var verify = new AttachmentSignature();
        verify.UserName = reader.ReadString(8);
        verify.KeyIdentifier = reader.ReadString(9);
        verify.Method = (SignatureMethod)reader.ReadInt32(10, false);
        verify.SignatureTime = reader.ReadDateTime(11, true);
        verify.VerifyData = reader.ReadBinary(12, false);
        result.Signatures = new[] { verify }.ToList();
      }
      return result;
    }

    /// <summary>
    /// Will read a typed record.
    /// </summary>
    /// <param name="reader">The data reader.</param>
    /// <param name="result">A typed result.</param>
    /// <returns>Returns the result.</returns>
    private object ReadTypedRecord(IDataReader reader, object result)
    {
      Mapping[] mappings =
        SqlRecordMappingFactory.GetRecordMapping(reader, result.GetType(), 1);
      for (int column = 1; column < reader.FieldCount; ++column)
      {
        // The mappings array is indexed by reader column number, and columns with no matching
        // member are null and skipped.
        Mapping mapping = mappings[column];
        if (mapping != null)
        {
          mapping.Apply(reader, result);
        }
      }
      return result;
    }

    /// <summary>
    /// Will read all content properties from database.
    /// </summary>
    /// <param name="db">The database context.</param>
    /// <param name="contentkey">The content key.</param>
    /// <returns>Returns a record.</returns>
    protected ContentReplicationRecord ReadContentRecord(
      DbCommandContext db, byte[] contentkey)
    {
      ContentReplicationRecord result =
        new ContentReplicationRecord();
      result.ContentKey = contentkey;

      db.PrepareProcedure("CUBE_P_ContentRead");
      db.AddParameter("ContentKey", contentkey);
      using (IDataReader reader = db.Command.ExecuteReader())
      {
        // Only the first row is read; with no row the record keeps just its key and default
        // disposition.
        if (reader.Read())
        {
          result.ContentLength = reader.ReadInt64(2, true);
          result.Content = reader.ReadBinary(3, true);
          // Content is flagged as included only when the content column was not null.
          result.Disposition |= result.Content != null
            ? ContentRecordDisposition.ContentIncluded
            : ContentRecordDisposition.Undefined;
        }
      }
      return result;
    }
  }
}
