using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Command with a selector as a parameter. The command is fulfilled by a particular
    /// authority and it does not require privileged access.
    /// </summary>
    [PermissionRequirement(typeof(MinimalAccess))]
    [SerializationSyntax(SyntaxIdentifier.AuthorityCertificateRequestCommand)]
    public class AuthorityCertificateRequestCommand : AuthorityCommand
    {
        /// <summary>
        /// Interaction of the request, used for continuing a progress chain
        /// </summary>
        [SerializationSyntax(1)]
        public string Interaction;

        /// <summary>
        /// Optional data of the request
        /// </summary>
        [SerializationSyntax(2)]
        public object Data;

        /// <summary>
        /// Selector specifying how the command is fulfilled
        /// </summary>
        [SerializationSyntax(3)]
        public object Selector;

        /// <summary>
        /// Request identifier of the certificate
        /// </summary>
        [SerializationSyntax(4)]
        public string CertReqID;
    }
}
