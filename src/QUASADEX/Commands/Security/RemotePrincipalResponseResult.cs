/*
 * Serialized response that uses the same interaction and content tags, 1 and 2, as
 * RemotePrincipalRequestCommand.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Security;

[SerializationSyntax(SyntaxIdentifier.RemotePrincipalResponse)]
    public class RemotePrincipalResponseResult
    {
        [SerializationSyntax(1L)] public object Interaction;
        [SerializationSyntax(2L)] public object Content;
    }
