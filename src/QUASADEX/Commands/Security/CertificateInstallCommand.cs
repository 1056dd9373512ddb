/*
 * Parses an optional request argument: an asset is stored translated and a number through
 * MakeLong. With neither, Request stays null.
 */
namespace QUASADEX.Commands.Security;

using Interfaces;
using Common;

[SyntaxSpecification(@"
        [
            asset . Request = Translate($) .
        |
            number . Request = MakeLong($) .
        ]
    ")]
    public class CertificateInstallCommand : CertificateCommand, ICommandWithIdentityResult
    {
        public object Request;
    }
