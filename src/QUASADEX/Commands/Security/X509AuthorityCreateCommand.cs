/*
 * Parses an X509 authority creation: a required common name expression comes first. Optional
 * SERIAL and SIGNER clauses follow in any order, and the signer identifier is translated.
 */
namespace QUASADEX.Commands.Security;

using Common;
using QUASADEX.Interfaces;

[SyntaxSpecification(@"
        ExpressionSyntax . CommonName = $ .
        {
            SERIAL ExpressionSyntax . SerialNumber = $ .
        |
            SIGNER identifier-with-suffix . Signer = Translate($) .
        }
    ")]
    public class X509AuthorityCreateCommand : X509Command, ICertificateObjectSource, ICommandWithCertificateResult
    {
        public object CommonName, SerialNumber, Signer;
    }
