using Security;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
/// <summary>
/// Security handle keyed by an anchor that also provides stream protection and exposes its
/// participants and storage.
/// </summary>
public interface IAnchorSecurityHandle : ISecurityHandle,
                                         global::Security.Interfaces.ISecurityStreamProtectionFactory,
                                         IObjectWithState,
                                         IObjectWithOwner
{
    //  Anchor the secured information is based on.
    byte[] Anchor { get; }

    //  Participation management.
    IParticipantCollection Participants { get; }

    //  Underlying cube storage.
    ICubeStorage Storage { get; }
}
}
