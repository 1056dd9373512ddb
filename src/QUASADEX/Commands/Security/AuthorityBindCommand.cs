using QUASADEX.Commands.Mail;

using Common;

namespace  QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents an operation that prepares the executing authority for responsibilities on the
    /// new domain
    /// </summary>
    [SyntaxSpecification(@"
        general-string . Domain = MakeString($) .
        TO
        (
            ServiceLocator . Location = $ .
        |
            NetworkEndPointDescriptor . Location = $ .
        )
    ")]
    public class AuthorityBindCommand : AuthorityCommand, ICommandBase
    {
        /// <summary>
        /// Domain which will be assumed by the authority
        /// </summary>
        public object Domain;

        /// <summary>
        /// Optional transfer provider locator for passing the domain trust
        /// </summary>
        public object Location;

    }
}
