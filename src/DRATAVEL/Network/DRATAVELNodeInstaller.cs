/*
 * Static helpers that set up a node through the call context's DA member: they register a
 * certificate, install storage and set the repository location and owner. A null status from
 * CertificateInstall matches the null check in RepositoryOwnerSet, so chaining the two skips the
 * owner step when no credential is given.
 */
using System;
using Common;
using DRATAVEL.Data;
using DRATAVEL.Network.Abstract;
using Security.Context;

namespace DRATAVEL.Network
{
	public static class DRATAVELNodeInstaller
	{
		private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELNodeInstaller));

		static void Trace (bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.CreateDebug().WithHeader("[{0,-30}] {1}","DRATAVELNodeInstaller",message).WithData(data).Submit();
			}
		}

		/// <summary>
		/// Returns null and registers nothing when credential is null; otherwise it converts the
		/// credential to certificate parameters and registers them.
		/// </summary>
		public static CertificateStatus CertificateInstall(IFunctionCallContext fcc, ISecurityContext credential)
		{
			CertificateParameters csreq;
			CertificateStatus csstat = null;

			if (credential != null)
			{
				csreq = Converters.CertificateConverter.GetCertificateParameters(credential);
				csstat = fcc.DA.CertificateRegister(csreq);
			}
			return csstat;
		}

		public static byte[] StorageInstall (IFunctionCallContext fcc)
		{
			var installer = new CUBE4725StorageInstaller(fcc);
			// Blocks on the asynchronous install until it finishes, then returns only the storage
			// key from the resulting status.
			var storstat = installer.Install().Result;
			return storstat.StorageKey;
		}

		public static void RepositoryLocationSet (IFunctionCallContext fcc, string uri)
		{
			ConfigurationRequest R = new ConfigurationRequest();
			R.Action = ConfigurationAction.RepositoryLocationSet;
			R.Argument2S = uri;
			fcc.DA.ConfigurationControl(R);
		}

		public static void RepositoryOwnerSet (IFunctionCallContext fcc, CertificateStatus certstat)
		{
			if (certstat != null)
			{
				ConfigurationRequest R = new ConfigurationRequest();
				R.Action = ConfigurationAction.RepositoryOwnerSet;
				R.Argument1 = certstat.CertificateID;
				fcc.DA.ConfigurationControl(R);
			}
		}
	}
}
