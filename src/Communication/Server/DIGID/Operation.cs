/*
 * Shared constants and enums for the digital identity server. The settings name the authentication
 * method group, the domain services CA subject and its master password file, the default RSA key
 * size, and the OCSP, CRL and certificate endpoints. The enums cover OAuth tag names, status and
 * action codes, certificate status, certificate purpose and handshake op codes.
 */
using Common;
using Communication.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Communication.Server.DIGID
{
    public static class DigitalIdentitySettings
    {
		public const string AuthenticationMethodGroup = "digid";
		public const string DomainServicesCADN = "CN=BRALERA Domain Services CA";
		public const string DomainServicesMasterPasswordFile = "cubedsca.token";
		/// <summary>
		/// RSA key length in bits.
		/// </summary>
		public const int DomainServiceDefaultKeyLengthRSA = 2048;
		public const string DomainServices_OCSP = "http://dsca.domainservices.example/ocsp";
		public const string DomainServices_CRL = "http://dsca.domainservices.example/crl";
		public const string DomainServices_CERTS = "http://dsca.domainservices.example/certs";
    }
	public enum OAuthTagNames
	{
		/// <summary>
		/// ToString on these members gives exactly these lowercase names, for example
		/// "redirect_uri".
		/// </summary>
		code, hsurl, redirect_uri, state
	}
}
namespace Communication.Server.DIGID.Commands
{
	public enum OpenIdentityStatusCode
	{
		/// <summary>
		/// initial is 0, so a default-valued status reads as initial.
		/// </summary>
		initial, invitation, acceptorselect, acceptorcredential, confirm, processing, failed, password, activateemail, acceptorready
	}
	public enum OpenIdentityValidateAction
    {
		none, reset, start, getchallenge, verifypassword, activateoptions, activaterequest, activateconfirm, sessioncommitment, tokenauthentication, verifytoken, getpreferences, setpreferences
	}
	public enum CertificateStatusCode
	{
		good, revoked, unknown
	}
}
namespace Communication.Server.DIGID.Abstract
{
	public enum CertificatePurpose
	{
		/// <summary>
		/// Unspecified is 0, so a default CertificatePurpose is Unspecified.
		/// </summary>
		Unspecified, 
		Root, DSCA, Domain, Leaf, OcspResponder,
	}
}
namespace Communication.Server.DIGID.Messages
{
	public enum HandshakeOpCode
    {
		validate, challenge
    }
}
