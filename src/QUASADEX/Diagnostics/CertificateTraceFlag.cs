/*
 * Declares an empty base class with three direct subclasses.
 * CertificateFreshnessOperationTraceFlag sits one level lower, under
 * CertificateOperationTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class CertificateTraceFlag
	{ }

	public class CertificateRequestTraceFlag : CertificateTraceFlag
	{ }

	public class CertificateOperationTraceFlag : CertificateTraceFlag
	{ }

	public class CertificateFreshnessOperationTraceFlag : CertificateOperationTraceFlag
	{ }

	public class CertificateApplicatorTraceFlag : CertificateTraceFlag
	{ }
}
