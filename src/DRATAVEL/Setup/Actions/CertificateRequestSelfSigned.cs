/*
 * Creates a self-signed host credential named after the repository, saves it under a .pfx file
 * name and passes it to the configurator through CertificateInstalled; an existing credential only
 * triggers a warning and does not stop creation.
 */
#define LANCOPEN
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Communication;
using Common;
using Common.Data;
using DORLERIA;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DORLERIA.Shell;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Model;
using Platform.Services;
using Platform.Services.Data;
using Security;
using Security.Context;
using DRATAVEL.Setup.Abstract;
using DRATAVEL.Setup.Actions;
using DRATAVEL.Security;

namespace DRATAVEL.Setup.Actions
{
	/// <summary>
	/// Action to configure the repository with a host credential.
	/// </summary>
	class CertificateRequestSelfSigned:ConfiguratorAction
	{
		public ISecurityContext Security
		{get; private set;}

		/// <summary>
		/// Perform the action.
		/// </summary>
		protected override Task ExecuteOverride()
		{
			// prepare
			ISecurityContext security;
			var username=Configurator.RepositoryName;
			var existings=TryOpenCredential();
			if(existings!=null) {
				Log.Warning("W5258-08: credential exists!");
			}
			var location=Configurator.RepositoryLocation;

			// self-sign certificate
			try {
				// The file name is the repository name plus ".pfx", so a repository named "repo"
				// gives "repo.pfx".
				var filename=username+".pfx";
				security=HostCertificateLoader.CreateCredential(Configurator.Protection, username, location, filename, Configurator.WorkingDirectory);
				Trace(true, LogSeverity.Report, "M5004-06: certificate "+username.Quote()+" self-signed saved "+filename.Quote()+".", security.ToDebugString());

				Configurator.CertificateInstalled(security);
			}
			catch(Exception e) {
				// Any failure is pruned to its significant exception and rethrown as an
				// ApplicationException wrapping it.
				e=e.PruneToSignificant();
				throw new ApplicationException("E4985-22: certificate creation failed.", e);
			}
			return Task.FromResult(0);
		}
	}
}
