/*
 * Serialized open command that carries only the requested name, at tag 1.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Security;

[SerializationSyntax(SyntaxIdentifier.RemotePrincipalOpen)]
    public class RemotePrincipalOpenCommand : SecurityCommand
    {
        [SerializationSyntax(1L)] public string RequestedName;
    }
