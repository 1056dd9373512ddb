using System.Linq;

using Common;

using DORLERIA.Changes;
using DORLERIA.Manifest;

namespace DORLERIA.Security
{
  /// <summary>
  /// This type specifies the level of trust that must be verified before acceptance of a signed entity.
  /// </summary>
  public enum TrustRelation
  {
    /// <summary>
    /// Default value; it names no trust level.
    /// </summary>
    Unspecified = 0,
    /// <summary>
    /// This type indicates that a signed entity must pass the test of being signed
    /// by an accredited repository.
    /// </summary>
    Repository,
    /// <summary>
    /// This type indicates that a signed entity must pass the test of being signed
    /// by a user that is trusted by the repository.
    /// </summary>
    User,
    /// <summary>
    /// This type indicates that a signed entity must pass the test of being signed
    /// by a subject with the same default collection as this repository.
    /// </summary>
    Generic,

    // the names callers use: the relation of a publication or repository location, and of a user
    None = Unspecified,
    Unknown = Generic + 1,
    Publication = Repository,
    Confirmed = Repository,
    Authored = Repository,
    Trusted = User,
    Self = User,
  }

  /// <summary>
  /// An instance of this interface monitors and caches trust in peer repositories based on the
  /// DORLERIA identification in manifest entries.
  /// It also caches manifest entries, so that they can be accessed efficiently outside 
  /// a database transaction.
  /// </summary>
  /// <remarks>
  /// The trust monitor is implemented with the publisher as a specialized publication when that is 
  /// used after exposure to the network.
  /// If the publisher is not trusted ... remote publications identified by an DORLERIA style key
  /// must be verified. 
  /// </remarks>
  /// <threadsafety safe="both"/>
  public interface ITrustMonitor
  {
    /// <summary>
    /// Return the manifest entry for publication identified by the publication path,
    /// but only if this trust monitor is already loaded.
    /// The returned manifest entry is only valid until the next database transaction.
    /// Reverifies the trust relation if the manifest was not verified. 
    /// May throw an exception.
    /// </summary>
    /// <param name="pid">A publication path, possibly incomplete.</param>
    /// <returns>A manifest entry, if one is found for the specified path.</returns>
    IManifestEntry TryLookup( string pid );
    /// <summary>
    /// Returns a manifest entry for a publication path if the entry has or can be trusted.
    /// Returned entry must be only valid until the next database transator.
    /// May throw an exception.
    /// </summary>
    /// <param name="pid">A publication path .... this is a full path known to the database.</param>
    /// <param name="rel">The level of trust required for acceptance.</param>
    /// <returns>A manifest entry that has been verified, if it exists.</returns>
    System.Threading.Tasks.Task<IManifestEntry> Lookup( string pid, TrustRelation rel );
    /// <summary>
    /// Invalidate a trust result based on previous results.
    /// </summary>
    /// <param name="pid">A publication path.</param>
    void Invalidate( string pid );
    /// <summary>
    /// Removes all current trust relations from the local cache.
    /// </summary>
    void Clear();
    /// <summary>
    /// This function verifies that this publication in a publisher migration 
    /// is indeed to be accepted for migration.
    /// The candidate at this time has just been accepted as a publication into a local repository.
    /// </summary>
    /// <param name="mentry">A manifest entry .... this is a full path known to the database.</param>
    /// <returns>True if the candidate is valid for registration a publisher.</returns>
    bool Register( IManifestEntry mentry );
  }
}
// EOF
