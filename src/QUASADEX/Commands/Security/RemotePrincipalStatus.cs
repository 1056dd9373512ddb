/*
 * Serialized remote principal status holding an identity, whether a private key is held, and
 * certificate content, at tags 1 to 3.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Security;

[SerializationSyntax(SyntaxIdentifier.RemotePrincipalStatus)]
    public class RemotePrincipalStatus
    {
        [SerializationSyntax(1L)] public object Identity;
        [SerializationSyntax(2L)] public bool HasPrivateKey;
        [SerializationSyntax(3L)] public ContentSpecifier Certificate;
    }
