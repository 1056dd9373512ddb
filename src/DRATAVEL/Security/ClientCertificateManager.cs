/*
 * Validates presented client certificates into authorization tickets and caches security contexts
 * by content key. ValidateCertificate caches the chain's non-end-entity certificates, opens a
 * credential for the client certificate through Protection and registers a session with Database,
 * turning any failure into a rejected result. LookupContext fills its content-key map on first use
 * from a caller-supplied certificate. Database and Protection are settable properties that both
 * paths use without checking them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using DORLERIA;
using DORLERIA.Security;
using DORLERIA.Security.Certificates;

using Common;
using Common.Stateful;

using DRATAVEL.Converters;
using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;

using Communication.Server.HTTP.Data;

using global::Security.Context;

namespace DRATAVEL.Security
{
	public class ClientCertificateManager : StatefulObject, IClientCertificateManager, IRepositoryCertificateCache
	{
		public ClientCertificateManager()
		{
			// Byte-array keys compare by reference under the default comparer, so
			// ByteArrayComparer is supplied to decide when two content keys are equal.
			_certmap = new Dictionary<byte[], ISecurityContext>(
				new ByteArrayComparer());

			Cache = new PfxCertificateCache();
		}

		public IDRATAVELDA Database { get;set; }
		public PfxProtectionService Protection { get; set; }

		private PfxCertificateCache Cache { get; }

		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(ClientCertificateManager));

		public CertificateValidationResult ValidateCertificate(CertificateValidationParameters p)
		{
			CertificateValidationResult rv;
			X509Certificate2[] rvtr = null;
			X509Certificate2Collection certs;
			X509Certificate2? clientClone = null;

			certs = new X509Certificate2Collection();
			rv = new CertificateValidationResult();

			if (p.Certificate == null)
				throw new ArgumentException("E5141-14: certificate argument required.");

			try
			{
				certs.Add(p.Certificate);

				if (p.Chain != null)
				{ // compute the trusted root certificate as the authority for the client certificate association
					// Only the certificates that are not end entities are kept, and each is
					// rebuilt from its raw bytes so the result holds new instances rather than the
					// chain's own.
					rvtr = p.Chain.ChainElements
						.OfType<X509ChainElement>()
						.Select(e => e.Certificate)
						.Where(c => !c.IsEndEntity())
						.Select(c => CloneCertificate(c))
						.ToArray();

					certs.AddRange(rvtr);

					// store the address of the client certificate chain 
					// into the local certificate cache -- so that all
					// certificate chain elements are cached, and therefore
					// reusable when validating the client certificate,
					// which has only the client certificate, and none of
					// the chain element certificates, attached.
					//
					foreach (var c in certs)
						try
						{
							Cache.AddToCache(new[] { c });
						}
						catch (Exception x)
						{
							Warning(true, "R5143-01: certificate " + c.Subject.Quote() + " failed to cache, ignored:", x);
						}
				}

				clientClone = new X509Certificate2(p.Certificate.GetRawCertData());

				var credential = Protection.OpenCredential(clientClone);

				rv.SecurityContext = this.CreateAuthorizationTicket(credential, p.ClientIP?.ToString());

				Trace(Verbose, "M4687-04: CUBE client certificate " + credential.UserName.Quote()
					+ " accepted " + (credential.IsTrustedName ? "trusted" : "anonymous") + "-name.");

				rv.Accepted = true;
			}
			catch (Exception ex)
			{
				// Every failure after the null check ends here with Accepted false and the
				// collected certificates logged; the subject prints empty when the failure came
				// before clientClone was built.
				Warning(true, "W4687-10: CUBE client certificate " + clientClone?.Subject?.Quote() + " validation failed:", ex, certs.ToDebugString());
				rv.Accepted = false;
			}

			return rv;
		}
		/// <summary>
		/// Runs at most two passes: a miss in the first opens a credential from certsource outside
		/// the lock and registers it unless another caller already did, and the second pass reads
		/// the registered entry, where a miss throws. A known key returns from the first pass
		/// without calling certsource.
		/// </summary>
		public ISecurityContext? LookupContext(byte[] contentkey,
			Func<X509Certificate2?> certsource)
		{
			ISecurityContext context = null;

			for (int phase = 1; context == null && phase <= 2; phase++)
			{
				lock (_certmap)
				{
					if (!_certmap.TryGetValue(contentkey, out context))
					{
						if (1 != phase)
							throw new InvalidOperationException("E4708-12: context registration error.");
					}
				}

				if (null == context)
				{
					var newcontext = Protection.OpenCredential(certsource());

					lock (_certmap)
					{
						if (!_certmap.ContainsKey(contentkey))
						{
							_certmap.Add(contentkey, newcontext);
							Trace(true, "M4708-15: certificate " + newcontext.UserName.Quote() + " registered.");
						}
					}
				}
			}

			return context;
		}

		/// <summary>
		/// Registers the certificate login with Database under a session id and returns a ticket
		/// carrying that id. The id is the ToBase32 text of ToSHA256 over user name, key identifier
		/// and the ToBase32 content key, so equal inputs give equal ids; the client IP travels in
		/// the request but is not part of the id.
		/// </summary>
		private IAuthorizationTicket CreateAuthorizationTicket(ISecurityContext security, string clientip)
		{
			AuthorizationTicket rv;
			var authrequest = new AuthRequestParameters();

			security.PopulateCertificateParameters(authrequest);

			authrequest.ClientIP = clientip;
			authrequest.IsTrustedName = security.IsTrustedName;

			var sessionid = $"CC-SID:{security.UserName}:{security.KeyIdentifier}:{authrequest.CertificateContentKey.ToBase32()}"
				.ToSHA256().ToBase32();

			Database.AuthClientCertificate(sessionid, authrequest);

			rv = new AuthorizationTicket();
			rv.IsAuthenticated = true;
			rv.UserName = security.UserName;
			rv.SessionIdentifier = sessionid;
			rv.KeyIdentifier = security.KeyIdentifier;
			rv.AuthenticationMethod = "ClientCertificate";
			rv.Origin = "CCM";

			return rv;
		}

		private X509Certificate2 CloneCertificate(X509Certificate2 c)
		{
			return new X509Certificate2(c.RawData);
		}

		#region FIELDS 

		private Dictionary<byte[], ISecurityContext> _certmap;

		#endregion
	}
}
