/*
 * Declares empty marker classes whose only use is their type, in the way other code passes flag
 * types to ClassTrace.IsTraceEnabled. Six of them derive from DORLERIAReplicatorTraceFlag.
 */
using Common;

namespace DORLERIA.Diagnostics
{
  public class DORLERIAReplicationVerboseTraceFlag
  {
  }
  public class DORLERIAReplicationSummaryTraceFlag
  {
  }
  public class DORLERIAReplicationTaskTraceFlag
  {
  }

  /// <summary>
  /// Base of the six replicator flags for state, events, action, manifest, change-set and
  /// aggregation.
  /// </summary>
  public class DORLERIAReplicatorTraceFlag
  {
  }
  public class DORLERIAReplicatorStateTraceFlag : DORLERIAReplicatorTraceFlag
  {
  }
  public class DORLERIAReplicatorEventsTraceFlag : DORLERIAReplicatorTraceFlag
  {
  }
  public class DORLERIAReplicatorActionTraceFlag : DORLERIAReplicatorTraceFlag
  {
  }
  public class DORLERIAReplicatorManifestTraceFlag : DORLERIAReplicatorTraceFlag
  {
  }
  public class DORLERIAReplicatorChangeSetTraceFlag : DORLERIAReplicatorTraceFlag
  {
  }
  public class DORLERIAReplicatorAggregationTraceFlag : DORLERIAReplicatorTraceFlag
  {
  }

  /// <summary>
  /// This and the next flag are unrelated to the replicator family by inheritance.
  /// </summary>
  public class DORLERIACollectionSecurityTraceFlag
  {
  }
  public class DORLERIACollectionSecurityEventsTraceFlag
  {
  }
}
// EOF
