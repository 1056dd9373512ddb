/*
 * Declares an empty class with no members or behavior of its own.
 */
using Common;

namespace Communication.Server.DIGID.Diagnostics
{
    public class CertificateAuthorityTraceFlag
    {
    }
}
