/*
 * Parses a certificate export: a required source comes first, followed by TO, WITH PRIVATE,
 * PASSWORD and FORMAT clauses in any order. IncludePrivateKey is an object that holds MakeLong(1)
 * when WITH PRIVATE appears and null otherwise.
 */
namespace QUASADEX.Commands.Security;

using Common;
using QUASADEX;
using QUASADEX.Interfaces;

[SyntaxSpecification(@"
        (
            IX509CertificateEnumerationSource . Source = $ .
        |
            identifier-with-suffix . Source = Translate($) .
        )
        {
            TO NamespacePathSpecifier . Destination = $ .
        |
            WITH PRIVATE . IncludePrivateKey = MakeLong(1) .
        |
            PASSWORD LabelSyntax . Password = $ .
        |
            FORMAT LabelSyntax . Format = $ .
        }
    ")]
    public class X509CertificateExportCommand : X509Command
    {
        public object Source, Destination, IncludePrivateKey, Password, Format;
    }
