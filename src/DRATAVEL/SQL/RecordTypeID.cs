using Common;

namespace DRATAVEL.SQL
{
  // ReSharper disable InconsistentNaming
  /// <summary>
  /// Represents known record types and their values as defined by the database store.
  /// </summary>
  /// <remarks>
  /// This enum MUST always be in synchronization with the database schema.
  /// </remarks>
  [PersistedEnumValues]
  internal enum RecordTypeID
  {
    /// <summary>
    /// Values are stored in the database and must match the codes that the stored procedures write
    /// into column 0 of each row; changing a value breaks reading of those rows.
    /// </summary>
    AttachResult = 101,
    RetentionStatus = 102,
    ContentStatus = 103,
    RepositoryStatus = 104,
    NodeStatus = 105,
    StorageStatus = 106,
    SessionStatus = 107,
    PolicyStatus = 108,
    JobStatus = 109,
    CertificateStatus = 110,
    RepositoryCertificateStatus = 111,
    SubscriptionStatus = 112,
    NotificationRecipient = 113,
    ContentBinding = 114,
    AccessControlResult = 120,
    GroupMemberResult = 121,
    VoucherStatus = 130,
    // v2.XX
    AuthAccessTokenData = 190,
    AuthAuthorizationTicket = 191,
    PermissionRecord = 192,
    /// <summary>
    /// No case in ReadRecord handles this value, so a row of this type throws as unsupported.
    /// </summary>
    ControlMasterListRecord = 201,
    /// <summary>
    /// The 300 to 349 range frames a replication stream, from the header at 300 to the trailer at
    /// 349.
    /// </summary>
    ReplicationHeader = 300,
    AnchorReplication = 301,
    AttachmentReplication = 302,
    RetentionReplication = 303,
    SignatureReplication = 304,
    PolicyReplication = 305,
    AccessControlReplication = 306,
    ReplicationTrailer = 349,
    BackupStatus = 350,
    ContentContainerStatus = 360,
    ConsensusReplicationStatus = 361,
    /// <summary>
    /// AttachNotFound is read the same way as AttachResult.
    /// </summary>
    AttachNotFound = 404,
    /// <summary>
    /// A row with this type is raised as a CubeDatabaseException instead of being returned.
    /// </summary>
    ErrorIndication = 900
  }
  // ReSharper restore InconsistentNaming
}
