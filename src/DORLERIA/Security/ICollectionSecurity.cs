using System;
using System.Threading.Tasks;
using Security.Context;

using DORLERIA.Security.Collections;
using DORLERIA.Security.Data;


namespace DORLERIA.Security
{
  /// <summary>
  /// Interface to the security context required by the DORLERIA replicator 
  /// and for security generally in DORLERIA. Also allows protection of local
  /// publications via an DORLERIA collection abstraction as explained below. 
  /// </summary>
  /// <remarks>
  /// <para>
  /// The ICollectionSecurity interface represents a particular cryptographic context
  /// in which protections are exchanged. The context contains a collection protection
  /// key that is shared by all publications in the collection, plus the list
  /// of participants.
  /// </para>
  /// <para>
  /// A collection participant is a user that has a participant
  /// key pair issued to it by a trusted Security Context. The security context
  /// encapsulates the access to the participant keys and eventually the trust between repositories. 
  /// </para>
  /// <para>
  /// The only way participants gain access to collections in an DORLERIA
  /// context is by way of an Participant Cryptogram. Unlike a worldwide
  /// group of which a participant may be a member, a collection partipant's 
  /// participation is defined by a very special collection cryptogram that
  /// is based on a secret shared by each participant in a collection.
  /// In behind the scenes DORLERIA mechanism, each and every DORLERIA publication is
  /// protected by the collection key.
  /// </para>
  /// <para>
  /// Publication collections are globally identified by a collection
  /// URI. The collection URI must be universally unique. 
  /// </para>
  /// </remarks>
  public interface ICollectionSecurity
  {
    /// <summary>
    /// Collection protection key obtained for this cryptographic collection.
    /// </summary>
    ICollectionProtectionKey CPK { get; }
    /// <summary>
    /// Security context in which the current DORLERIA repository runs.
    /// </summary>
    ISecurityContext Security { get; }
    /// <summary>
    /// Set of participants currently available for cryptograms.
    /// </summary>
    ParticipantCollection Participants { get; }
    /// <summary>
    /// Returns this collection security's latest publication time as
    /// reported in the last collection security operation.
    /// The collection security is system wide, unlike individual 
    /// publications that are versioned. 
    /// </summary>
    DateTime? PublicationTime { get; }
    /// <summary>
    /// Returns true if the key was created in the context of this instance.
    /// </summary>
    bool WasKeyCreated { get; }
    /// <summary>
    /// Refreshes the current state of the collection.
    /// Leaves the connection with the security system open.
    /// Must be called after an Exchange operation.
    /// </summary>
    /// <returns>A task that yields an async status.</returns>
    Task<CollectionSecurityStatus> Update();
    /// <summary>
    /// This function returns the collection protection key.
    /// If the key was not available and 'allowcreate' is true,
    /// then a new key is created, otherwise, an error status is returned.
    /// </summary>
    /// <param name="allowcreate">Allows sending a create request to the DORLERIA CPK server.</param>
    /// <returns>A task that yields an async status.</returns>
    Task<CollectionSecurityStatus> AcquireProtectionKey( bool allowcreate );
    /// <summary>
    /// Returns the current collection protection key set.
    /// </summary>
    /// <returns>A task that provides the result.</returns>
    Task<CollectionProtectionKeySet> GetProtectionKeys();
  }
}
// EOF
