using Common;

namespace QUASADEX.Commands.Identity
{
    /// <summary>
    /// Command that validates an identity
    /// </summary>
    [SyntaxSpecification(@"
        identifier-with-suffix . Identity = Translate($) .
        |
        number . Identity = MakeLong($) .
    ")]
    public class IdentityValidateCommand : IdentityCommand
    {
        /// <summary>
        /// Identity to validate
        /// </summary>
        public object Identity;
    }
}
