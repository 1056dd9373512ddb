// STAND-IN for the framework's SubjectAlternativeNameBuilder (System.Core of .NET Framework 4.7.2
// and later), which Mono 6.8's System.Core does not have. It keeps the members its callers use,
// AddDnsName and Build, and lets BouncyCastle encode the GeneralNames of the extension.
using System.Collections.Generic;

using Org.BouncyCastle.Asn1.X509;

namespace System.Security.Cryptography.X509Certificates
{
	/// <summary>Collects DNS names and builds the subjectAltName extension (2.5.29.17) from them.</summary>
	public sealed class SubjectAlternativeNameBuilder
	{
		private readonly List<GeneralName> _names = new List<GeneralName>();

		public void AddDnsName(string dnsName) => _names.Add(new GeneralName(GeneralName.DnsName, dnsName));

		public X509Extension Build(bool critical = false)
			=> new X509Extension("2.5.29.17", new GeneralNames(_names.ToArray()).GetDerEncoded(), critical);
	}
}
