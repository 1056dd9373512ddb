/*
 * Extension methods on the function call context that find a signer's certificate through its data
 * access lookup. The group-signer overload copies user name and key identifier into a plain signer
 * reference and delegates; the main overload scans the returned records, loads the first X.509
 * entry that parses, and throws when none does.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Common;

using Communication.Server.HTTP;

using DRATAVEL.Converters;

using DRATAVEL.Data;

using global::Security.Context;
using global::Security.P4536.Data;

using Log = Common.Log;

namespace DRATAVEL.Security
{
	internal static class CubeHostCertificateResolver
	{
		private static bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(CubeHostCertificateResolver));

		/// <summary>
		/// Writes a debug entry tagged with the class name padded to 30 characters, and only when
		/// condition holds.
		/// </summary>
		private static void Trace(bool condition, string message, params object[] data)
		{
			if (condition)
				Log.CreateDebug()
					.WithHeader("[{0,-30}] {1}", nameof(CubeHostCertificateResolver), message)
					.WithData(data)
					.Submit();
		}
		private static void Warning(bool condition, string message, params object[] data)
		{
			if (condition)
				Log.CreateDebug()
					.WithHeader("[{0,-30}] {1}", nameof(CubeHostCertificateResolver), message)
					.WithData(data)
					.Submit();
		}

		public static X509Certificate2? LookupCertificate(this Network.Abstract.IFunctionCallContext fcc, GroupSignerReference sigref)
		{
			return fcc.LookupCertificate(new SignerReference { UserName = sigref.UserName, KeyIdentifier = sigref.KeyIdentifier });
		}

		/// <summary>
		/// Look up a signer reference certificate
		/// </summary>
		public static X509Certificate2 LookupCertificate(this Network.Abstract.IFunctionCallContext fcc, SignerReference sigref)
		{
			X509Certificate2 lastfound = null;

			Trace(ShowVerbose, "R4288-74: CUBE host certificate lookup " + sigref.UserName + " ...",
				sigref.ToDebugString());

			foreach (var cr in fcc.DA.CertificateLookup(sigref))
			{
				// Records of other certificate types are skipped, and records whose bytes fail to
				// load are logged and skipped, so one bad record does not end the search.
				if (cr.CertificateType == "X.509")
				{
					var x509cert = TryLoadX509Certificate(cr.Encoded);

					if (x509cert != null)
					{
						lastfound = x509cert;
						break;
					}
				}
			}

			if (lastfound == null)
				throw new ApplicationException("E4288-15: certificate not found.");

			return lastfound;
		}

		private static X509Certificate2 TryLoadX509Certificate(byte[] encoded)
		{
			X509Certificate2 rv = null;

			try
			{
				rv = new X509Certificate2(encoded);
			}
			catch (Exception ex)
			{
				Warning(true, "W4288-17: CUBE certificate loading error [" + ex.GetType().Name + "]:", ex);
			}

			return rv;
		}
	}
}
