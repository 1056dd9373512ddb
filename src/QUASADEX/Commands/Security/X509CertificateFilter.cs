/*
 * Parses a filter from a source and a MATCH label. Because the filter itself implements
 * IX509CertificateEnumerationSource, it can serve as the source of another filter, a check or an
 * export.
 */
namespace QUASADEX.Commands.Security;

using Common;
using Interfaces;

[SyntaxSpecification(@"
    (
        ~
        IX509CertificateEnumerationSource . Source = $ .
        (
            MATCH LabelSyntax . SearchArgument = $ .
        )
    )
    ")]
    [SyntaxParsingOptions(true)]
    public class X509CertificateFilter : X509Command, IX509CertificateEnumerationSource, ICommandWithCertificateResult
    {
        public object Source, SearchArgument;
    }
