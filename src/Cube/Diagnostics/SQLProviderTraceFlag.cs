namespace Cube.Diagnostics
{
    /// <summary>
    /// Root of the SQL provider flags. All subflags below inherit from it, except
    /// CubeStorageBindingWriteTraceFlag.
    /// </summary>
    public class SQLProviderTraceFlag { }

    /// <summary>
    /// This trace flag affects the number of parameters being passed to
    /// the stored procedures as traced in the diagnostics log.  If this flag is set, nothing
    /// will be recorded, otherwise the inputs of the stored procedures as well as all
    /// corresponding inputs from higher backend functions will be recorded.
    /// </summary>
    public class SQLProviderCommandTraceFlag : SQLProviderTraceFlag { }

    public class SQLProviderWarningsTraceFlag : SQLProviderTraceFlag { }

    public class SQLProviderVerboseTraceFlag : SQLProviderTraceFlag { }

    /// <summary>
    /// This flag affects how verbose the SQL provider will be when reporting the result
    /// ACL lists for operations.
    /// </summary>
    public class SQLProviderACLTraceFlag : SQLProviderTraceFlag { }

    public class SQLProviderMarkTraceFlag : SQLProviderTraceFlag { }

    /// <summary>
    /// <para>
    /// Disables database change notifications for this instance.  This means when operations
    /// are performed, the actual database command to deliver any notifications will not be run,
    /// and thus nothing will be sent to the registered recipient.
    /// </para>
    /// <para>
    /// Note that the option for forcing change notifications to be sent was removed from the database
    /// command.  Instead, change notifications are generated based on the instance setting for the
    /// provider, in addition to the information from the instruction table.
    /// </para>
    /// </summary>
    public class SQLProviderDisableNotificationTraceFlag : SQLProviderTraceFlag { }

    /// <summary>
    /// Promotes all attachment-only write requests to also write a database
    /// entry (by default just the last-change time-stamp) to store a the data
    /// retention period and to guard against attempts to remove out-dated
    /// attachments.  This also causes an notification to be sent.
    /// </summary>
    public class SQLProviderRetentionTraceFlag : SQLProviderTraceFlag { }

    public class SQLProviderActionIOTraceFlag : SQLProviderTraceFlag { }

    /// <summary>
    /// Causes the SQL provider in the instance to bypass all local checks of authenticated
    /// nodes paramaters at the underlying SQL provider instance, and instead rely on the
    /// information conveyed by the network caller.
    /// </summary>
    public class SQLProviderIgnoreNodeChecksTraceFlag : SQLProviderTraceFlag { }

    /// <summary>
    /// Causes the SQL provider in the instance to bypass any and all checks of supported caller
    /// credentials once it is well past the initial authentication step.
    /// </summary>
    public class SQLProviderIgnoreCallerChecksTraceFlag : SQLProviderTraceFlag { }

    public class SQLProviderAttachmentAccessTraceFlag : SQLProviderTraceFlag { }

    /// <summary>
    /// The allowed and denied flags share the attachment access base, so both are covered by that
    /// group.
    /// </summary>
    public class SQLProviderAttachmentAccessAllowedTraceFlag : SQLProviderAttachmentAccessTraceFlag { }

    public class SQLProviderAttachmentAccessDeniedTraceFlag : SQLProviderAttachmentAccessTraceFlag { }

    /// <summary>
    /// Enables tracing of SQL commands used for writing to binding storage tables.
    /// </summary>
    public class CubeStorageBindingWriteTraceFlag { }

    /// <summary>
    /// Enables SQL command tracing in CubeSQLReport.
    /// </summary>
    public class CubeSQLReportTraceFlag : SQLProviderTraceFlag { }

    public class CubeSQLReportRecordTraceFlag : SQLProviderTraceFlag { }
}
