/*
 * Serialized request pairing an interaction with content at tags 1 and 2, and declaring
 * MinimalAccess as its permission requirement.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Security;

[SerializationSyntax(SyntaxIdentifier.RemotePrincipalRequest)]
    [PermissionRequirement(typeof(MinimalAccess))]
    public class RemotePrincipalRequestCommand : SecurityCommand
    {
        [SerializationSyntax(1L)] public object Interaction;
        [SerializationSyntax(2L)] public object Content;
    }
