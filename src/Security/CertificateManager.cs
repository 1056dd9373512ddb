using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Common;
using Serialization.BER;

using Security.X509;
using Security.X509.Extensions;

namespace Security
{
	/// <summary>
	/// Adapts certificate checks from SslStream-style callbacks to the replaceable
	/// ValidateCallback, which the static constructor sets to the default standalone validator.
	/// </summary>
	public static class CertificateManager
	{
		private  static readonly X50XDefaultStandaloneValidation DefaultValidator;
		public static X50XValidationEventHandler ValidateCallback;
		
		static CertificateManager() {
			DefaultValidator = new X50XDefaultStandaloneValidation();
			ValidateCallback = DefaultValidator.ValidateCertificate;
		}
		public static bool CheckCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			bool result = false;

			// Only X509Certificate2 instances are passed on; any other certificate type is
			// rejected.
			if (certificate is X509Certificate2 cert) {
				var args = new X50XValidationEventArgs() {
					PolicyErrors = errors,
					Native = cert,
					Chain = chain
				};

				ValidateCallback?.Invoke(sender, args);
				// The decision is whatever the handler left in Accepted; if ValidateCallback is
				// null, no handler runs and Accepted keeps its initial value.
				result = args.Accepted;
			}

			return result;
		}

		/// <summary>
		/// Vaildation method that checks the X509 certificate extensions for EKU matches.
		/// </summary>
		/// <returns><c>true</c>, if certificate was vaildated, <c>false</c> otherwise.</returns>
		/// <param name="certificate">The certificate object implementing the ICertificate interface.</param>
		/// <param name="intent">The OID representing the EKU intent.</param>
		/// <param name="name">The name that must match the certificate Cn.</param>
		public static bool ValidateCertificate(ICertificate certificate, ObjectIdentifier intent, string name)
		{
			bool result = true;

			if (certificate is X50XCertificate cert) {
				// &= does not short-circuit, so ValidateName always runs and can still throw after
				// a failed EKU check.
				result &= ValidateEKU(cert, intent);
				result &= ValidateName(cert, name);
			}

			else {
				throw new NotSupportedException($"E3350-02: certificate manager argument [{certificate}] was not accepted.");
			}

			return result;
		}

		private static bool ValidateEKU(X50XCertificate c, ObjectIdentifier intent)
		{
			bool result;

			// Only the first ExtendedKeyUsage extension is consulted; any further ones are
			// ignored.
			var ekus = c.Extensions.OfType<ExtendedKeyUsageExtension>().FirstOrDefault();

			if (ekus != null) {
				result = ekus.OIDs.Where(o => (intent == o)).Any();
			}

			else {
				// default is any extended key usage default
				result = true;
			}

			return result;
		}

		private static bool ValidateName(X50XCertificate c, string name)
		{
			bool result;
			string cn = c.Name;

			if (NameValidation.ValidateHostName(cn)) {
				result = cn.Equals(name, StringComparison.InvariantCultureIgnoreCase);
			}

			else {
				// A CN that is not a plain host name is accepted only in "*." wildcard form; any
				// other form throws instead of returning false.
				if (cn.StartsWith("*.")) {
					result = WildcardFactory.BuildWildcards(cn).IsMatch(name);
				}
				else {
					throw new ArgumentException("E2614-35: name " + cn.Quote() + " was not accepted.");
				}
			}

			return result;
		}
	}
}
