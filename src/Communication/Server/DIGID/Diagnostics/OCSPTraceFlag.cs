/*
 * Trace flag types for the certificate authority, service credentials and OCSP I/O. Two derive
 * from CertificateAuthorityTraceFlag, the SQL service credential flag derives from the general
 * one, and the OCSP flag stands alone.
 */
namespace Communication.Server.DIGID.Diagnostics
{
    public class CertificateAuthorityVerboseTraceFlag : CertificateAuthorityTraceFlag
    {
        public CertificateAuthorityVerboseTraceFlag() { }
    }

    public class CertificateAuthoritySQLTraceFlag : CertificateAuthorityTraceFlag
    {
        public CertificateAuthoritySQLTraceFlag() { }
    }

    public class ServiceCredentialTraceFlag
    {
        public ServiceCredentialTraceFlag() { }
    }

    public class ServiceCredentialSQLTraceFlag : ServiceCredentialTraceFlag
    {
        public ServiceCredentialSQLTraceFlag() { }
    }

    public class OcspIOTraceFlag
    {
        public OcspIOTraceFlag() { }
    }
}
