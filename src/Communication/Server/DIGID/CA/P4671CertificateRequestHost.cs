/*
 * Assembles an RSA end-entity certificate request from a parameter object. Each piece is derived
 * on first access through a Lazy field and then cached, so a validator that fails keeps throwing
 * on later reads. Reading Request pulls in the public key and then the extensions, which in turn
 * read the key identifier, domain name and repository URIs. IssuerInfo supplies the signer's
 * validity window, the serial number and the default repository URIs. It must be assigned before
 * Request is first read, and its setter refuses once that has happened. Validity runs from today's
 * UTC midnight for one year, clamped to the signer's own validity.
 */
using DORLERIA.Validation;

using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;

using Common;
using Common.Collections;

using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;

using Security.P4661;
using Security.X509;

using Serialization.BER;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Communication.Server.DIGID.CA
{
	internal class P4671CertificateRequestHost : CertificateFactory
	{
		// fields
		private readonly Lazy<String> _domainname;
		private readonly Lazy<CertificateRequest> _request;
		private readonly Lazy<DateTimeOffset> _notbefore;
		private readonly Lazy<DateTimeOffset> _notafter;
		private readonly Lazy<AsymmetricAlgorithm> _publickey;
		private readonly Lazy<X509Extension[]> _extensions;
		private readonly Lazy<String[]> _repositoryuris;
		private readonly Lazy<Byte[]> _encodedpublickey;
		private readonly Lazy<PublicKeyInfo> _keyinfo;
		private readonly Lazy<Byte[]> _keyidentifier;
		private readonly Lazy<Byte[]> _serialnumber;
		private readonly Lazy<String> _keyalgorithm;
		/// <summary>
		/// A plain field rather than a Lazy because it is an input, guarded by the IssuerInfo
		/// setter.
		/// </summary>
		private CertificateIssuerInfo _issuerinfo;

		// properties
		public TimeSpan Duration {get;} = TimeSpan.FromDays(100);
		public string DomainName { get { return _domainname.Value; } }
		public byte[] EncodedPublicKey { get { return _encodedpublickey.Value; } }
		public X509Extension[] Extensions { get { return _extensions.Value; } }
		public CertificateIssuerInfo IssuerInfo
		{
			get { return _issuerinfo; }
			set
			{
				// Building the request reads RepositoryURIs and so IssuerInfo, so changing the
				// issuer after that point would leave the cached request out of step with it.
				if (_request.IsValueCreated) throw new InvalidOperationException(
						$"E4701-08: request was already created.");
				_issuerinfo = value;
			}
		}
		public string KeyAlgorithm { get { return _keyalgorithm.Value; } }
		public byte[] KeyIdentifier { get { return _keyidentifier.Value; } }
		public PublicKeyInfo KeyInfo { get { return _keyinfo.Value; } }
		public DateTimeOffset NotBefore { get { return _notbefore.Value; } }
		public DateTimeOffset NotAfter { get { return _notafter.Value; } }
		public CertificateRequestParameters P { get; }
		public AsymmetricAlgorithm PublicKey { get { return _publickey.Value; } }
		public IEnumerable<string> RepositoryURIs { get { return _repositoryuris.Value; } }
		public CertificateRequest Request { get { return _request.Value; } }
		public byte[] SerialNumber { get { return _serialnumber.Value; } }

		/// <summary>
		/// Null until IssuerInfo is set with a certificate; the validity calculations then skip
		/// clamping.
		/// </summary>
		private X509Certificate2 Signer { get { return IssuerInfo?.IssuerCertificate; } }

		public P4671CertificateRequestHost(CertificateRequestParameters p, string servicehost)
			: base(servicehost)
		{
			P = p;
			// Each factory runs at most once, on the first read of its property. The ToArray calls
			// freeze the iterator results so that later reads see the same extension instances
			// instead of re-running the iterator.
			_domainname = new Lazy<String>(ValidateDomainName);
			_request = new Lazy<CertificateRequest>(ValidateRequest);
			_publickey = new Lazy<AsymmetricAlgorithm>(ValidatePublicKey);
			_encodedpublickey = new Lazy<Byte[]>(ValidateEncodedPublicKey);
			_repositoryuris = new Lazy<String[]>(() => ValidateRepositoryURIs().ToArray());
			_extensions = new Lazy<X509Extension[]>(() => ValidateExtensions().ToArray());
			_serialnumber = new Lazy<Byte[]>(ValidateSerialNumber);
			_keyinfo = new Lazy<PublicKeyInfo>(ValidatePublicKeyInfo);
			_keyidentifier = new Lazy<Byte[]>(ValidateKeyIdentifier);
			_notbefore = new Lazy<DateTimeOffset>(ValidateNotBefore);
			_notafter = new Lazy<DateTimeOffset>(ValidateNotAfter);
			_keyalgorithm = new Lazy<String>(ValidateKeyAlgorithm);
		}

		public override String ToString()
			=> GetType().Name;

		/// <summary>
		/// Shorthand that logs at Debug severity when the condition holds.
		/// </summary>
		private void Trace(Boolean condition, String message, params Object[] data)
		{
			if (condition) Trace(true, LogSeverity.Debug, message, data);
		}

		private void Trace(Boolean condition, LogSeverity severity, String message, params Object[] data)
		{
			if (condition) Log.Create(severity)
				.WithHeader("[{0,-30}] {1}", this, message)
				.WithData(data)
				.Submit();
		}

		// Get-Value Checking
		private String ValidateDomainName()
		{
			// Only e-mail and host selectors carry a domain, and for either of them the name comes
			// from the selector's domain; any other selector kind is rejected.
			var selector = QUASADEX.Converter.CommonConverters.IdentityConverter.ConvertToSelector(P.RequestedName);
			switch (selector)
			{
				case EmailIdentitySelector emailIdentity:
					return emailIdentity.Domain.Domain.Name;
				case HostIdentitySelector hostIdentity:
					return hostIdentity.Domain.Domain.Name;
				default:
					throw new NotSupportedException($"E4671-05: identity selector [{selector}] was not supported.");
			}
		}

		private PublicKeyInfo ValidatePublicKeyInfo()
		{
			// Parses P.PublicKey as BER and loads it as public key info; ValidatePublicKey and
			// ValidateKeyAlgorithm both switch on the resulting type.
			return PublicKeyInfo.Load(BERNode.Parse(P.PublicKey));
		}

		private Byte[] ValidateEncodedPublicKey()
		{
			return P.PublicKey;
		}

		/// <summary>
		/// SHA-1 over the full bytes of P.PublicKey as supplied; this value becomes the Subject Key
		/// Identifier extension.
		/// </summary>
		private Byte[] ValidateKeyIdentifier() => EncodedPublicKey.ToSHA1();

		private AsymmetricAlgorithm ValidatePublicKey()
		{
			// Only RSA is accepted, and the resulting RSA object holds the modulus and exponent
			// alone, with no private part.
			var key = KeyInfo;
			switch (key)
			{
				case RSAPublicKeyInfo rsa:
					{
						return RSA.Create(new RSAParameters
						{
							Modulus = rsa.Modulus,
							Exponent = rsa.PublicExponent
						});
					}
				default:
				throw new NotSupportedException($"E4671-12: key [{key}] was not supported.");
			}
		}

		private IEnumerable<String> ValidateRepositoryURIs()
		{
			// Explicit locations win. Otherwise a non-repository request inherits the issuer's
			// URIs, while a repository with no explicit locations gets none and fails the check
			// below.
			var uriset = new OrderedSet<String>();

			if (P.RepositoryLocations != null && P.RepositoryLocations.Length != 0)
				uriset.AddRange(P.RepositoryLocations);
			else if (!P.IsRepository)
			{
				var issueruris = IssuerInfo?.RepositoryURIs;
				if (issueruris != null)
					uriset.AddRange(issueruris);
			}

			// Validate the presence of at least one repository.
			if (!uriset.Any()) throw new CertificateRequestException(
					$"E4701-10: CUBE client certificate request domain {DomainName.Quote()} default repository URI unavailable.", null);

			// Normalize.
			uriset = new OrderedSet<String>(uriset.Select(
				u => RepositoryUriValidator.NormalizeRepositoryURI(u)));

			// Check if any of them are not associated with the domain of the certificate.
			var extras = uriset.Where(r => !(IssuerInfo?.RepositoryURIs?.Contains(r) ?? false)).ToArray();
			// A URI missing from the issuer's list is only logged as a warning, not rejected; when
			// there is no IssuerInfo, every URI counts as extra.
			if (extras.Length != 0) Trace(true, LogSeverity.Warning,
					$"W4996-11: certificate uses repositories not associated with domain, allowed:", extras.ToSeparatorList("\n"));
									
			Trace(true, $"M4701-09: using repository URI(s): " + uriset.ToSeparatorList(null));
			// Distinct guards against duplicates that normalization may have produced from inputs
			// written differently.
			return uriset.Distinct();
		}

		private DateTimeOffset ValidateNotBefore()
		{
			// Casting DateTime.UtcNow gives a zero offset, so its year, month and day are the UTC
			// date, rebuilt at midnight with a zero offset; a request made at any hour therefore
			// starts at that UTC day's midnight.
			var yearstart = (DateTimeOffset) DateTime.UtcNow;
			var requestbegin = new DateTimeOffset(yearstart.Year, yearstart.Month, yearstart.Day, 0, 0, 0, default);

			// Signer may be null if not available (subsequent generation).
			if (Signer != null && requestbegin < Signer.NotBefore)
				requestbegin = Signer.NotBefore;

			return requestbegin;
		}

		private DateTimeOffset ValidateNotAfter()
		{
			// Takes one year after NotBefore, cut back to the signer's expiry when that comes
			// first. For example, a signer expiring three months after NotBefore yields a
			// three-month certificate.
			var requestend = NotBefore.AddYears(1);
			if (Signer != null && (DateTimeOffset) Signer.NotAfter < requestend)
				requestend = Signer.NotAfter;

			return requestend;
		}

		private String ValidateKeyAlgorithm()
		{
			switch (KeyInfo)
			{
				case RSAPublicKeyInfo rsa:
					return "RSA";
				default:
					return KeyInfo.GetType().Name;
			}
		}

		private Byte[] ValidateSerialNumber()
		{
			// The serial number is best to be valid here.
			if (IssuerInfo == null)
				throw new ArgumentException($"E4702-01: certificate issuer info required.");

			return IssuerInfo.SerialNumber;
		}

		// Definitions for certificate request building.
		private IEnumerable<X509Extension> ValidateExtensions()
		{
			// Additionally, if this is a CA, then we add the TRUE flag.
			// Notionally, we would set pathlen = 0 and false flag here.
			yield return new X509BasicConstraintsExtension(false, false, 0, true);

			// Important flags as well for the certificates.
			var usage = 0
				| X509KeyUsageFlags.KeyAgreement
				| X509KeyUsageFlags.KeyEncipherment
				| X509KeyUsageFlags.DigitalSignature;

			// These are all allowed to be used on RSA.
			yield return new X509KeyUsageExtension(usage, true);

			// Subject Key Identifier
			yield return new X509SubjectKeyIdentifierExtension(KeyIdentifier, false);

			// These are artifacts from putting them together.
			yield return CreateSubjectAlternativeName();
			// CreateSubjectAlternativeName and CreateExtendedKeyUsage return null when their
			// parameter lists are empty. Those nulls stay in the Extensions array and are dropped
			// by OfType in ValidateRequest. The basic constraints yielded earlier mark a non-CA
			// certificate as critical, and key usage is critical too.
			yield return CreateExtendedKeyUsage();

			// Specify where to obtain issuing authority.
			yield return CertificateExtensionFactory.CreateAuthorityInfoAccess(
					DomainName, GetServiceURI);

			// Specify where to obtain revocation list.
			yield return CertificateExtensionFactory.CreateCRLDistributionPoints(
					DomainName, GetServiceURI);

			// Add the 4661 extension for the service names and repositories.
			yield return new P4661CertificateExtension(P.ServiceNames, RepositoryURIs);
		}

		private CertificateRequest ValidateRequest()
		{
			// The subject is a single CN holding the requested name as given, with UTF-8 strings
			// forced.
			var subjectdn = new X500DistinguishedName($"CN={P.RequestedName}",
				X500DistinguishedNameFlags.UseUTF8Encoding |
				X500DistinguishedNameFlags.ForceUTF8Encoding);

			CertificateRequest request;
			// Only an RSA public key yields a request, with SHA-256 and PKCS#1 v1.5 padding
			// recorded as the signature scheme; the request holds no private key.
			switch (PublicKey)
			{
				case RSA rsa:
					request = new CertificateRequest(subjectdn, rsa, HashAlgorithmName.SHA256,
							RSASignaturePadding.Pkcs1);
					break;
				default:
					throw new NotSupportedException($"E4671-65: public key [{PublicKey}] was not supported.");
			}

			// Now add the extensions we build for the CUBE framework.
			foreach (var ext in Extensions.OfType<X509Extension>())
				request.CertificateExtensions.Add(ext);

			return request;
		}

		private X509EnhancedKeyUsageExtension CreateExtendedKeyUsage()
		{
			X509EnhancedKeyUsageExtension extendedKeyUsage = null;

			// Returns null when EnhancedKeyUsage is null or yields no OIDs.
			if (P.EnhancedKeyUsage != null)
			{
				var oids = new OidCollection();
				foreach (var ekey in P.EnhancedKeyUsage)
				{
					Oid oid;
					switch (ekey)
					{
						// The three short names map to the standard serverAuth, clientAuth and
						// emailProtection OIDs. Any other string is handed to Oid as is, for
						// example a dotted OID value.
						case "server":
							oid = new Oid("1.3.6.1.5.5.7.3.1");
							break;
						case "client":
							oid = new Oid("1.3.6.1.5.5.7.3.2");
							break;
						case "email":
							oid = new Oid("1.3.6.1.5.5.7.3.4");
							break;
						default:
							oid = new Oid(ekey);
							break;
					}

					oids.Add(oid);
				}

				if (0 < oids.Count)
				{
					// Marked non-critical.
					extendedKeyUsage = new X509EnhancedKeyUsageExtension(oids, false);
				}
			}

			return extendedKeyUsage;
		}

		private X509Extension CreateSubjectAlternativeName()
		{
			X509Extension san = null;
			var dnsnames = P.DnsNames;
			// Only DNS names go into the alternative name, and the result is null when none are
			// given.
			if (dnsnames != null && dnsnames.Any())
			{
				var sanbuilder = new SubjectAlternativeNameBuilder();
				foreach (var name in dnsnames)
					sanbuilder.AddDnsName(name);

				san = sanbuilder.Build();
			}

			return san;
		}
	}
}
