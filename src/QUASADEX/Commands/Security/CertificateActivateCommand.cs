using QUASADEX.Attributes;
using Common;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Identity.Locators;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents a command that activates a given certificate request based on authority activation
    /// identifier and a given code
    /// </summary>
    [SyntaxSpecification(@"
        [ 
            identifier-with-suffix . Request = Translate($) . 
        |
            number . Request = MakeLong($) .
        ]
        CODE general-string . ActivationCode = $ .
    ")]
    public class CertificateActivateCommand : CertificateCommand, ICommandWithResult
    {
        /// <summary>
        /// Request identifier to activate. Must be the same as the current command in progress
        /// if the command is still running.
        /// </summary>
        public object Request;

        /// <summary>
        /// Activation code to use
        /// </summary>
        public string ActivationCode;
    }
}
