/*
 * Turns a textual certificate argument into credential parameters and opens or creates the
 * credential through a protection service. ConvertCertificateSource parses the argument into a
 * HostCertificateSource, OpenCredential maps that source either to a PFX file with its password or
 * to a machine-store lookup by name and hash, and CreateCredential creates a new credential and
 * reopens it by its hash.
 */
using System;
using System.IO;

using DORLERIA;
using DORLERIA.Security;
using DORLERIA.Security.Data;

using Common;

using global::Security;
using global::Security.Context;
using global::Security.Interfaces.Passwords;

namespace DRATAVEL.Security
{
	public class HostCertificateLoader
	{
		/// <summary>
		/// open the credential, as specified
		/// </summary>
		public static ISecurityContext OpenCredential(PfxProtectionService protection, string argument, string directory = null)
		{
			if (string.IsNullOrWhiteSpace(argument))
				throw new ArgumentException("E4985-20: credential argument required.");

			ISecurityContext security;
			var source = ConvertCertificateSource(argument);

			source.WorkingDirectory = directory;

			security = OpenCredential(protection, source);

			return security;
		}
		/// <summary>
		/// open a credential, from a source
		/// </summary>
		public static ISecurityContext OpenCredential(PfxProtectionService protection, HostCertificateSource source)
		{
			var p = new CredentialParameters();

			if (source.PfxFile != null)
			{
				// A PFX name is combined with the working directory when one is set; otherwise it
				// is used as given.
				p.FileName = source.WorkingDirectory != null
					? Path.Combine(source.WorkingDirectory, source.PfxFile)
					: source.PfxFile;

				p.Password = source.Password;
			}
			else
			{
				p.Name = source.CommonName;
				p.CertHash = source.CertHash;
				p.UseStore = true;
				p.UseMachineStore = true;
			}

			var security = protection.OpenCredential(p);

			return security;
		}

		public static ISecurityContext CreateCredential(IAONProtectionService protection,
			string commonname, string repositoryuri, string filename = null, string workdir = null)
		{
			var p = new CredentialParameters();

			p.Name = commonname;
			p.FileName = filename;
			p.RepositoryURI = repositoryuri;
			p.SecurityDirectory = workdir;

			if (p.FileName == null)
				p.UseStore = true;
			else
				p.Password = PasswordFactory.FromPlainText("");

			// The hash reported by creation is written back so the reopen and the parameters
			// stored on the context identify the new certificate.
			var status = protection.CreateCredential(p);

			p.CertHash = status.CertHashString;

			var security = protection.OpenCredential(p);

			security.SetAttribute(@"parameters", p);

			return security;
		}
		public static IPasswordHandle ConvertPassword(string argument)
		{
			// Splits only at the first colon, so "plain:a:b" yields the password text "a:b".
			var pos = argument.Split(new[] { ':' }, 2);
			IPasswordHandle rv;

			if (2 == pos.Length)
			{
				switch (pos[0])
				{
					case "plain": rv = PasswordFactory.FromPlainText(pos[1]); break;
					default: throw new ArgumentException($"E4735-24: certificate source password format {pos[0].Quote()} unsupported.");
				}
			}
			else
			{
				throw new ArgumentException($"E4735-23: certificate source PFX password parameter malformed.");
			}

			return rv;
		}
		public static HostCertificateSource? ConvertCertificateSource(string argument)
		{
			string[] pos;
			HostCertificateSource rv;

			if (argument != null)
			{
				rv = new HostCertificateSource();

				// Only the first colon splits: "host.pfx:plain:pw" gives file "host.pfx" and
				// "plain:pw" for ConvertPassword, while "x509-cn:name" sets the common name.
				pos = argument.Split(new[] { ':' }, 2);

				if (pos.Length > 1)
				{
					switch (pos[0])
					{
						case "certhash":
						case "x509-certhash":
							rv.CertHash = pos[1];
							break;

						case "common-name":
						case "x509-cn":
							rv.CommonName = pos[1];
							break;

						default:
							// an unknown prefix is accepted only as a PFX file name,
							// followed by its password declaration...

							if (Path.GetExtension(pos[0]) == ".pfx")
							{
								rv.PfxFile = pos[0];
								rv.Password = ConvertPassword(pos[1]);
								break;
							}

							throw new ArgumentException($"E4735-22: certificate source {pos[0].Quote()} was not supported.");
					}
				}
				else
				{
					// Without a colon, a name whose extension is exactly ".pfx" (case-sensitive
					// comparison) becomes a PFX file with no password; anything else is taken as a
					// common name.
					if (Path.GetExtension(argument) == ".pfx")
						rv.PfxFile = argument;
					else
						rv.CommonName = argument;
				}
			}
			else
			{
				rv = null;
			}

			return rv;
		}
	}
}
