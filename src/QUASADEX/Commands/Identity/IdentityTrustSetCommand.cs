using Common;

namespace QUASADEX.Commands.Identity
{
    /// <summary>
    /// Command that grants trust to an identity
    /// </summary>
    [SyntaxSpecification(@"
        identifier-with-suffix . Subject = Translate($) .
        GRANT 
        Intent . Argument = $ .
    ")]
    public class IdentityTrustSetCommand : IdentityCommand
    {
        /// <summary>
        /// Identity whose trust is set
        /// </summary>
        public object Subject;

        /// <summary>
        /// Granted intent
        /// </summary>
        public object Argument;

        /// <summary>
        /// Evidence supporting the trust
        /// </summary>
        public object Evidence;
    }
}
