/*
 * Describes the SQL schema for the DIGID services under a fixed application name and version. It
 * registers scripts, by resource name, from this assembly: tables and views first, then stored
 * procedures. The list includes the preference table, the access-token and endpoint procedures,
 * and the certificate tables that the control operation and repository use.
 */
namespace Communication.Server.DIGID.Preferences
{
using System;
using Common.Data;

public class DigitalIdentityServicesSchema : SqlSchemaTemplate
{

	public DigitalIdentityServicesSchema()
	{
		ApplicationName = "DigitalIdentityPreferences";
		Version = "1.0.5034.8";
		// Each name refers to a resource in the assembly that defines this class, so a listed name
		// needs a matching embedded script.
		AddResourceFiles
		(
			GetType().Assembly,
			// tables, views:
			"DIGID_ACCEPTOR_INVITER_PREFERENCES",
			"DIGID_SERVICE_ACCESS_TOKEN",
			"DIGID_SERVICE_CREDENTIAL",
			"DIGID_SERVICE_PERMISSION",
			"DIGID_SERVICE_ENDPOINT",
			"DIGID_CERTIFICATE_DATA",
			"DIGID_CERTIFICATE_NAME",
			"DIGID_CERTIFICATE_STATUS",
			"DIGID_KEY_CONTAINER",
			"DIGID_DOMAIN_PROFILE",
			"DIGID_DOMAIN_CERTIFICATE",
			"DIGID_SECURITY_PROFILE",
			"DIGID_HOST_VERIFICATION",
			"DIGID_PROMOTION_VOUCHER",
			"DIGID_ISSUER_CRL",
			// procedures:
			"DIGID_P_WriteAccessToken",
			"DIGID_P_ServiceCredentialRead",
			"DIGID_P_ServiceCredentialWrite",
			"DIGID_P_ServicePermissionRead",
			"DIGID_P_ServicePermissionWrite",
			"DIGID_P_ServiceEndpointsRead",
			"DIGID_P_NameRegister",
			"DIGID_P_CertificateAllocate",
			"DIGID_P_CertificateRegister",
			"DIGID_P_CertificateAuthority",
			"DIGID_P_CertificateIssue",
			"DIGID_P_CertificateStatus",
			"DIGID_P_CertificateRevocations",
			"DIGID_P_CertificateSelect",
			"DIGID_P_CRLImport",
			"DIGID_P_CRLRead",
			"DIGID_P_HostVerificationWrite",
			"DIGID_P_HostVerificationCheck",
			"DIGID_P_DomainManifest",
			"DIGID_P_VoucherPromotionInquiry",
			"DIGID_P_VoucherPromotionControl"
		);
	}
}
}
