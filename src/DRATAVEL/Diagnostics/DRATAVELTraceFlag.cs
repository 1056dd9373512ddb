/*
 * Declares empty marker classes that carry meaning only through their type and their place in the
 * inheritance tree, for use as trace flags. Most derive from DRATAVELTraceFlag, some through the
 * sub-roots DRATAVELWebSocketTraceFlag, CUBE5122HostTraceFlag and CUBE5122ClientTraceFlag. Four
 * further roots stand outside that tree, each with its own children: CUBE4453JobManagerTraceFlag,
 * CUBE4711BackupFileTraceFlag, CUBE4725StorageInstallerTraceFlag and CUBEPublisherTraceFlag. Three
 * classes have neither a base nor children. Adding a flag means choosing its base, because that
 * choice decides which family it joins.
 */
namespace DRATAVEL.Diagnostics
{
    /// <summary>
    /// Root of the main family; none of these classes has members, so the flags are told apart only
    /// by type.
    /// </summary>
    public class DRATAVELTraceFlag
    {
    }

    /// <summary>
    /// Separate from DRATAVELWebSocketWarningsTraceFlag, which derives from the web-socket sub-root
    /// rather than from this class.
    /// </summary>
    public class DRATAVELWarningsTraceFlag : DRATAVELTraceFlag
    {
    }
    public class DRATAVELHandlerTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELAuthenticationTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELDispatcherCallsTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELDispatcherContextTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELWebTaskIOTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELFunctionTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELDispatcherVerboseTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELDispatcherEventsTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELDispatcherBypassSecurityTraceFlag : DRATAVELTraceFlag
    {
    }

    /// <summary>
    /// Sub-root: the web-socket IO, events and warnings flags derive from this class, so they reach
    /// DRATAVELTraceFlag only through it.
    /// </summary>
    public class DRATAVELWebSocketTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELWebSocketIOTraceFlag : DRATAVELWebSocketTraceFlag
    {
    }

    public class DRATAVELWebSocketEventsTraceFlag : DRATAVELWebSocketTraceFlag
    {
    }

    public class DRATAVELWebSocketWarningsTraceFlag : DRATAVELWebSocketTraceFlag
    {
    }

    public class DRATAVELClientIOTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELClientEventsTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELVerboseTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELConnectTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELClientStreamsTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELDatabaseSQLTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELNotificationManagerTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELIgnoreServiceRunningTraceFlag : DRATAVELTraceFlag
    {
    }

    /// <summary>
    /// Not derived from DRATAVELTraceFlag, so it forms a separate switch family.
    /// </summary>
    public class CUBE4453JobManagerTraceFlag
    {
    }

    public class CUBE4453JobManagerVerboseTraceFlag : CUBE4453JobManagerTraceFlag
    {
    }

    public class CUBE4453JobManagerEventsTraceFlag : CUBE4453JobManagerTraceFlag
    {
    }

    /// <summary>
    /// Separate root outside the DRATAVELTraceFlag tree, with six children.
    /// </summary>
    public class CUBE4711BackupFileTraceFlag
    {
    }

    public class CUBE4711BackupFileVerboseTraceFlag : CUBE4711BackupFileTraceFlag
    {
    }

    public class CUBE4711BackupFileWriteTraceFlag : CUBE4711BackupFileTraceFlag
    {
    }

    public class CUBE4711BackupFileReadTraceFlag : CUBE4711BackupFileTraceFlag
    {
    }

    public class CUBE4711BackupFileIOTraceFlag : CUBE4711BackupFileTraceFlag
    {
    }

    public class CUBE4711BackupFileEventsTraceFlag : CUBE4711BackupFileTraceFlag
    {
    }

    public class CUBE4711BackupFileSummaryTraceFlag : CUBE4711BackupFileTraceFlag
    {
    }

    /// <summary>
    /// Separate root outside the DRATAVELTraceFlag tree, with three children.
    /// </summary>
    public class CUBE4725StorageInstallerTraceFlag
    {
    }

    public class CUBE4725StorageInstallerVerboseTraceFlag : CUBE4725StorageInstallerTraceFlag
    {
    }

    public class CUBE4725StorageInstallerEventsTraceFlag : CUBE4725StorageInstallerTraceFlag
    {
    }

    public class CUBE4725StorageInstallerSummaryTraceFlag : CUBE4725StorageInstallerTraceFlag
    {
    }

    /// <summary>
    /// Has no base and no children; CUBEBackupVerboseTraceFlag does not derive from it, despite the
    /// shared prefix.
    /// </summary>
    public class CUBEBackupDetailsTraceFlag
    {
    }

    public class CUBEBackupVerboseTraceFlag
    {
    }

    /// <summary>
    /// Also stands alone, with no base and no children.
    /// </summary>
    public class CUBERetentionProcedureTraceFlag
    {
    }

    /// <summary>
    /// The three configurator flags all derive directly from DRATAVELTraceFlag; no configurator
    /// sub-root groups them.
    /// </summary>
    public class DRATAVELConfiguratorTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELConfiguratorStateTraceFlag : DRATAVELTraceFlag
    {
    }

    public class DRATAVELConfiguratorEventsTraceFlag : DRATAVELTraceFlag
    {
    }

    /// <summary>
    /// Separate root outside the DRATAVELTraceFlag tree, with three children.
    /// </summary>
    public class CUBEPublisherTraceFlag
    {
    }

    public class CUBEPublisherVerboseTraceFlag : CUBEPublisherTraceFlag
    {
    }

    public class CUBEPublisherValidatorTraceFlag : CUBEPublisherTraceFlag
    {
    }

    public class CUBEPublisherPromiscousTlsTraceFlag : CUBEPublisherTraceFlag
    {
    }

    /// <summary>
    /// Sub-root inside the main family; the two CUBERepositoryRelay flags and
    /// CUBE5122VerboseTraceFlag derive from it.
    /// </summary>
    public class CUBE5122HostTraceFlag : DRATAVELTraceFlag
    {
    }

    public class CUBERepositoryRelayAPITraceFlag : CUBE5122HostTraceFlag
    {
    }

    public class CUBERepositoryRelayEventsTraceFlag : CUBE5122HostTraceFlag
    {
    }

    public class CUBE5122VerboseTraceFlag : CUBE5122HostTraceFlag
    {
    }

    /// <summary>
    /// Sub-root inside the main family; the CUBENetClient flags derive from it as well as the
    /// CUBE5122Client ones, so both groups share this ancestor.
    /// </summary>
    public class CUBE5122ClientTraceFlag : DRATAVELTraceFlag
    {
    }

    public class CUBENetClientIOTraceFlag : CUBE5122ClientTraceFlag
    {
    }

    public class CUBENetClientVerboseTraceFlag : CUBE5122ClientTraceFlag
    {
    }

    public class CUBENetClientWarningsTraceFlag : CUBE5122ClientTraceFlag
    {
    }

    public class CUBE5122ClientVerboseTraceFlag : CUBE5122ClientTraceFlag
    {
    }

    public class CUBE5122ClientNotificationsTraceFlag : CUBE5122ClientTraceFlag
    {
    }

    public class CUBE5122ClientEventsTraceFlag : CUBE5122ClientTraceFlag
    {
    }

    public class CUBE5122ClientIOTraceFlag : CUBE5122ClientTraceFlag
    {
    }
}
