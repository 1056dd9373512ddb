/*
 * Security command with an actor, a requested name and a location, and a syntax attribute with no
 * grammar clauses.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification]
    public class RemotePrincipalConnectCommand : SecurityCommand
    {
        public object Actor, RequestedName, Location;
    }
