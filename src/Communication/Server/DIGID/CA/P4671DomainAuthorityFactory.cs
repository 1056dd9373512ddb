/*
 * Builds a domain certificate-authority certificate from a fresh 2048-bit RSA key and a subject of
 * CN=<domain>. It adds critical CA extensions that allow one further level of CAs below it, plus
 * access and revocation locations pointing at the "dsca" service. The key, subject, extensions and
 * request are each made once on first use and then cached. CreateCertificate has a root
 * certificate sign the cached request and attaches the generated private key to the result.
 */
using Common;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Communication.Server.DIGID.Abstract;

namespace Communication.Server.DIGID.CA
{
	internal class P4671DomainAuthorityFactory : CertificateFactory
	{
		private readonly Lazy<CertificateRequest> _request;
		private readonly Lazy<X500DistinguishedName> _subjectdn;
		private readonly Lazy<X509Extension[]> _extensions;
		private readonly Lazy<RSA> _privatekey;

		public CertificateRequest Request { get { return _request.Value; } }
		public X500DistinguishedName SubjectDN { get { return _subjectdn.Value; } }

		public String DomainName { get; }

		protected X509Extension[] Extensions { get { return _extensions.Value; } }
		protected RSA PrivateKey { get { return _privatekey.Value; } }

		public P4671DomainAuthorityFactory(String domainname, String servicehost) : base(servicehost)
		{
			DomainName = domainname ?? throw new ArgumentNullException();

			// set the lazy-initialization objects to support first-time initialization.
			_request = new Lazy<CertificateRequest>(ValidateRequest);
			_subjectdn = new Lazy<X500DistinguishedName>(ValidateSubjectDN);
			_extensions = new Lazy<X509Extension[]>(() => ValidateExtensions().ToArray());
			// now allocate the property.
			_privatekey = new Lazy<RSA>(ValidatePrivateKey);
		}

		private X500DistinguishedName ValidateSubjectDN()
		{
			return new X500DistinguishedName($"CN={DomainName}");
		}

		private IEnumerable<X509Extension> ValidateExtensions()
		{
			yield return CreateBasicConstraints();  // Copied from sub-CA to sub-CA cert.
			yield return CreateKeyUsage();          // Copied from sub-CA to sub-CA cert.

			// Yield the in-built factory creators for certificates.
			yield return CertificateExtensionFactory.CreateAuthorityInfoAccess(
					"dsca", GetServiceURI);
			yield return CertificateExtensionFactory.CreateCRLDistributionPoints(
					"dsca", GetServiceURI);
		}

		/// <summary>
		/// A new key for each factory instance; caching it matters because the request and
		/// CopyWithPrivateKey must use the same key.
		/// </summary>
		private RSA ValidatePrivateKey()
		{
			return RSA.Create(2048);
		}

		private CertificateRequest ValidateRequest()
		{
			// NOTE: The Issuer DN must match the Subject DN of the CA for the
			// authority key identified of the client certificates to match.
			var cr = new CertificateRequest(SubjectDN, PrivateKey,
						HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

			// per constructor, create the extension with the extender.
			cr.CertificateExtensions.Add(CreateSubjectKeyIdentifier(cr));

			// The Subject Key Identifier, computed from the request's public key, is added first,
			// followed by the cached CA extensions.
			foreach (var ext in Extensions)
			{
				cr.CertificateExtensions.Add(ext);
			}

			return cr;
		}

		public X509Certificate2 CreateCertificate(
				X509Certificate2 root, DateTimeOffset start, DateTimeOffset end, Byte[] serialnumber)
		{
			var certreq = Request;
			// The Authority Key Identifier is taken from the root and added to the cached request
			// before signing.
			certreq.CertificateExtensions.Add(CertificateExtensionFactory.CreateAuthorityKeyIdentifier(
					root, critical: false));

			// The root must carry its private key to sign, and the framework rejects a start or
			// end outside the root's validity.
			var localPrivateCert = certreq.Create(root	// Establish the root as the issuer.
					, start, end, serialnumber);

			// Certificates created from an issuer come back without the subject's private key, so
			// the generated key is attached here.
			if (!localPrivateCert.HasPrivateKey)
			{
				localPrivateCert = localPrivateCert.CopyWithPrivateKey(PrivateKey);
			}

			return localPrivateCert;
		}

		private X509BasicConstraintsExtension CreateBasicConstraints()
		{
			// A path length of 1 lets this CA sign one more layer of CAs below it.
			var basicConstraints = new X509BasicConstraintsExtension(
				certificateAuthority: true,
				hasPathLengthConstraint: true,
				pathLengthConstraint: 1,
				critical: true);
			return basicConstraints;
		}

		private X509Extension CreateKeyUsage()
		{
			// Limits the key to signing certificates and revocation lists.
			X509KeyUsageFlags keyUsageFlags = X509KeyUsageFlags.CrlSign |
				X509KeyUsageFlags.KeyCertSign;
			var keyUsage = new X509KeyUsageExtension(keyUsageFlags, critical: true);
			return keyUsage;
		}

		private X509Extension CreateSubjectKeyIdentifier(CertificateRequest certreq)
		{
			var ski = new X509SubjectKeyIdentifierExtension(certreq.PublicKey, critical: false);
			return ski;
		}
	}
}
