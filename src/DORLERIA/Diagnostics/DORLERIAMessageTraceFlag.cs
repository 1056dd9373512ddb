/*
 * Empty classes that serve only as keys for trace switches: code passes one of these types to
 * ClassTrace.IsTraceEnabled to decide whether to trace. Any type can serve as a key, and
 * DORLERIA4260Stream uses its own type that way. The file groups related switches under a common
 * base for the message spooler, the workspace, the inventory, the namespace, locks and
 * repositories, while the data-set mapper, trust monitor, contact tracking and mount switches
 * stand alone.
 */
namespace DORLERIA.Diagnostics
{
	/// <summary>
	/// Marker types with no members. Trace switches are looked up by type, for example
	/// ClassTrace.IsTraceEnabled(typeof(DORLERIANamespaceVerboseTraceFlag)). The base classes group
	/// related switches.
	/// </summary>
	public class DORLERIAMessageTraceFlag
	{
	}
	public class MessageSpoolerVerboseTraceFlag : DORLERIAMessageTraceFlag
	{
	}
	public class MessageSpoolerEventsTraceFlag : DORLERIAMessageTraceFlag
	{
	}
	public class MessageSpoolerStateTraceFlag : DORLERIAMessageTraceFlag
	{
	}
	public class MessageChannelSearchTraceFlag : DORLERIAMessageTraceFlag
	{
	}
	/// <summary>
	/// The three DataSetMapper switches share no base class, so each one is a separate, ungrouped
	/// switch.
	/// </summary>
	public class DataSetMapperSummaryTraceFlag
	{
	}
	public class DataSetMapperEventsTraceFlag
	{
	}
	public class DataSetMapperModificationsTraceFlag
	{
	}
	public class DORLERIAWorkspaceTraceFlag
	{
	}
	public class DORLERIAWorkspaceVerboseTraceFlag : DORLERIAWorkspaceTraceFlag
	{
	}
	public class DORLERIAWorkspaceStateTraceFlag : DORLERIAWorkspaceTraceFlag
	{
	}
	public class DORLERIAWorkspaceEventsTraceFlag : DORLERIAWorkspaceTraceFlag
	{
	}
	public class DORLERIAWorkspaceIOTraceFlag : DORLERIAWorkspaceTraceFlag
	{
	}
	public class DORLERIAWorkspaceChangeNotifyTraceFlag : DORLERIAWorkspaceTraceFlag
	{
	}
	public class DORLERIAWorkspaceWarningsTraceFlag : DORLERIAWorkspaceTraceFlag
	{
	}
	public class DORLERIAWorkspaceMountTraceFlag : DORLERIAWorkspaceTraceFlag
	{
	}
	/// <summary>
	/// This switch sits in the workspace group, not in a collection group of its own.
	/// </summary>
	public class DORLERIACollectionEntryEventsTraceFlag : DORLERIAWorkspaceTraceFlag
	{
	}

    public class DORLERIAInventoryTraceFlag
    {
	}
    public class DORLERIAInventoryEventTraceFlag : DORLERIAInventoryTraceFlag
    {
	}
    public class DORLERIAInventoryStateTraceFlag : DORLERIAInventoryTraceFlag
    {
	}
    public class DORLERIAInventoryVerboseTraceFlag : DORLERIAInventoryTraceFlag
    {
	}
    /// <summary>
    /// DORLERIA4260Namespace reads its Verbose, Setup and Notifications switches from this group.
    /// </summary>
    public class DORLERIANamespaceTraceFlag
    {
	}
    public class DORLERIANamespaceVerboseTraceFlag : DORLERIANamespaceTraceFlag
    {
	}
    public class DORLERIANamespaceSetupTraceFlag : DORLERIANamespaceTraceFlag
    {
	}
    public class DORLERIANamespaceNotificationsTraceFlag : DORLERIANamespaceTraceFlag
    {
	}
    public class DORLERIATrustMonitorTraceFlag
    {
	}
    public class DORLERIAContactTrackingTraceFlag
    {
	}
    public class DORLERIALockTraceFlag
    {
	}
    public class DORLERIALockEntryTraceFlag : DORLERIALockTraceFlag
    {
	}
    public class DORLERIALockHandleTraceFlag : DORLERIALockTraceFlag
    {
	}
    public class DORLERIALockVerboseTraceFlag : DORLERIALockTraceFlag
    {
	}
    public class DORLERIALockDLMTraceFlag : DORLERIALockTraceFlag
    {
	}
    public class DORLERIALockEventsTraceFlag : DORLERIALockTraceFlag
    {
	}

    /// <summary>
    /// The two mount switches also have no common base class.
    /// </summary>
    public class DORLERIAMountVerboseTraceFlag
    {
	}
    public class DORLERIAMountManagerEventsTraceFlag
    {
    }
    /// <summary>
    /// Base of the repository group, with four subclasses: IO, session events, session state and
    /// monitor verbose.
    /// </summary>
    public class RepositoryTraceFlag
    {
    }
    public class RepositoryIOTraceFlag : RepositoryTraceFlag
    {
    }
    public class RepositorySessionEventsTraceFlag : RepositoryTraceFlag
    {
    }
    public class RepositorySessionStateTraceFlag : RepositoryTraceFlag
    {
    }
    public class RepositoryMonitorVerboseTraceFlag : RepositoryTraceFlag
    {
    }
}
