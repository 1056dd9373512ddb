/*
 * How a group member is referenced: KeyIdentifier, the zero default, or QualifiedName.
 */
namespace QUASADEX.Commands.Identity.Elements
{

public enum GroupMemberReferenceKind
{
    KeyIdentifier = 0,
    QualifiedName = 1
}
}
