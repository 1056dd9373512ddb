/*
 * Holds one parsed certificate source: PFX file and password, common name, or hash.
 */
using global::Security.Interfaces.Passwords;

namespace DRATAVEL.Security
{
	public class HostCertificateSource
	{
		public string CommonName;
		public string CertHash;
		public string PfxFile;
		public IPasswordHandle Password;
		public string WorkingDirectory;
	}
}
