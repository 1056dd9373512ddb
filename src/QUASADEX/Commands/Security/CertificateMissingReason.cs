using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Error reason for a missing certificate
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.CertificateMissingReason)]
    public class CertificateMissingReason : ErrorReason
    {
    }
}
