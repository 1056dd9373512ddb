using System;
using System.Linq;
using System.Threading.Tasks;

using Common;

using DORLERIA.Replication.Data;

namespace DORLERIA.Replication
{
  /// <summary>
  /// This interface represents the replication engine for the DORLERIA replication protocol. 
  /// Each instance exists separately for each local DORLERIA publication collection associated with a
  /// replication agent, one-to-one between collection and replicator.
  /// The replicator is responsible for exchanges with his one collection repository, and supports 
  /// the replication protocol, including pull replication, push replication, and publication.
  /// </summary>
  /// <remarks>
  /// Supports an DORLERIA replicator protocol.
  /// </remarks>
  public interface IReplicator : IDisposable
  {
    /// <summary>
    /// Must be set to true before bind.
    /// Allows setup for update on the collection manifest during the bind phase.
    /// </summary>
    bool AllowCreate { get; set; }
    /// <summary>
    /// Returns the currently bound DORLERIA collection URI.
    /// </summary>
    string CollectionURI { get; }
    /// <summary>
    /// The collection repository this replicator exchanges with.
    /// </summary>
    IRepositoryLocator Repository { get; }
    /// <summary>
    /// Bind to the collection and get the collection manifest and also binds the collection for update.
    /// </summary>
    /// <returns>UpToDate when local collection matches remote collection.</returns>
    Task<CollectionPublisherStatus> BindAsync();
    /// <summary>
    /// Closes down the replicator in preparation of shutdown.
    /// </summary>
    /// <returns>A 'wait' type result.</returns>
    Task Close();
    /// <summary>
    /// Reports the bound collection's current state as held by the replicator.
    /// </summary>
    ReplicatorState GetReplicatorState();
    /// <summary>
    /// Setup to establish a bidirectional replication.
    /// </summary>
    /// <returns>UpToDate when local collection matches remote collection.</returns>
    Task<CollectionPublisherStatus> SetupAsync();
    /// <summary>
    /// This function is called to push changes to the collection repository from the client.
    /// - Aggregate all pending changes locally outside transaction
    /// - Post aggregated changes to central repository with local transaction 
    /// </summary>
    /// <returns>The aggregated change-set records to be sent to the collection repository.</returns>
    Task<ReplicationResult> PushAsync();
    /// <summary>
    /// This function is called to pull client updates, by setting a new collection manifest.
    /// </summary>
    Task SetManifest( IPublicationManifest manifest );
    /// <summary>
    /// UnBind from the collection and release the lock but preserving the manifest.
    /// </summary>
    /// <returns>LocalNewer when local publisher has a new change-set relative to remote. No de facto update is currently exchanged.</returns>
    Task<CollectionPublisherStatus> UnBindAsync();
  }
}
// EOF
