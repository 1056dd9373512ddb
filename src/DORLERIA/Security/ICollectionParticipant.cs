using DORLERIA.Security.Collections;
using Security.Context;

namespace DORLERIA.Security
{
  /// <summary>
  /// This interface represents a collection participant.
  /// The user name or secure token identify the participant for cryptogram retrieval 
  /// from the repository.
  /// </summary>
  public interface ICollectionParticipant
  {
    /// <summary>
    /// Security context in which the current DORLERIA repository runs.
    /// </summary>
    ISecurityContext Security { get; }
    /// <summary>
    /// The encrypted template between the collection protection
    /// key and the participant key.
    /// </summary>
    ParticipantCryptogramInfo Cryptogram { get; }
    /// <summary>
    /// Identifies the participant for cryptogram retrieval.
    /// </summary>
    string UserName { get; }
  }
}
// EOF
