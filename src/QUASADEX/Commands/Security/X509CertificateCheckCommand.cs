/*
 * Parses a certificate check whose source is an enumeration source such as X509CertificateFilter,
 * a translated identifier or a file path, plus an optional validator label.
 */
namespace QUASADEX.Commands.Security;

using Common;

[SyntaxSpecification(@"
        {
            IX509CertificateEnumerationSource . Source = $ .
        |
            identifier-with-suffix . Source = Translate($) .
        |
            FILE NamespacePathSpecifier . Source = $ .
        |
            VALIDATOR LabelSyntax . Validator = $ .
        }
    ")]
    public class X509CertificateCheckCommand : X509Command, ICommandWithResult
    {
        public object Source, Validator;
    }
