/*
 * Parses a remote principal manager creation from a translated ON collection identifier and an AS
 * host identity, in any order.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        {
            ON identifier-with-suffix . Collection = Translate($) .
        |
            AS IdentitySpecifier . HostIdentity = $ .
        }
    ")]
    public class RemotePrincipalManagerCreateCommand : SecurityCommand, ICommandWithResult
    {
        public object Collection;
        public object HostIdentity;
    }
