/*
 * Carries the settings that define a pfx credential: certificate hash, key algorithm and bit
 * count, certificate-store choices, PKCS#12 content, repository and file location, name, a
 * password handle, extended key usages, and whether an existing credential may be overwritten. The
 * class has no logic of its own.
 */
using Security.Interfaces.Passwords;
using Security;
using Security.Context;
using Security.P4363;
using Security.P4536;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;

namespace DORLERIA.Security.Data
{
	///<summary>CredentialParameters - Gets/sets parameters defining the content of a pfx-credential.</summary>
	public class CredentialParameters : ICredentialParameters
	{
		public string CertHash { get; set; }
		public string Algorithm;
		public int NumberOfBits;
		public bool UseMachineStore;
		public bool UseStore;
		public byte[] Pkcs12Content;
		public string RepositoryURI;
		public string SecurityDirectory { get; set; }
		public string FileName { get; set; }
		public string Name { get; set; }
		public IPasswordHandle Password { get; set; }
		public string StoreName { get; set; }
		public string[] ExtendedKeyUsage;
		public bool OverwriteExisting;


	}
}
