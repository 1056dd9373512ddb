/*
 * Requests a certificate for this repository, turns the returned certificates into a credential,
 * saves it as a PFX file in the working directory and reports it to the configurator. The request
 * carries the repository name, local IP address and server port, and it reuses an existing
 * credential when TryOpenCredential finds one. The request is disposed on every path, and any
 * failure is rethrown as E4990-07 with the pruned original as inner exception.
 */
#region -- using --

using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Common;

using DRATAVEL.Configuration;
using DRATAVEL.Setup.Abstract;

using DORLERIA.Security;
using DORLERIA.Security.Data;

using Security;
using Security.Context;

#endregion

namespace DRATAVEL.Setup.Actions
{
	using System.Security.Cryptography;
    internal class CertificateRequestTrustedName : ConfiguratorAction
    {
        /// <summary>
        /// Always true, so the progress traces below are always written at Verbose severity.
        /// </summary>
        protected bool ShowCA => true;

        protected override Task ExecuteOverride()
        {
            X509Certificate2Collection result;

            CUBERepositoryCertReq certificateRequest = null;

            PfxProtectionService protection = this.Configurator.Protection;
            string repositoryName = base.Configurator.RepositoryName;
            certificateRequest = new CUBERepositoryCertReq();

            try
            {
                certificateRequest.HostName = repositoryName;
                // Without a configured local address the request uses 0.0.0.0.
                certificateRequest.HostIPAddress = P.RepositoryLocalIPAddress ?? "0.0.0.0";
                certificateRequest.HostPort = Configurator.ServerPort;

				{
	                ISecurityContext credentialSecurityContext = TryOpenCredential();
	                if (credentialSecurityContext != null)
	                {
	                    certificateRequest.WithExistingCredential(credentialSecurityContext);
	                }

	                Trace(ShowCA, "M4990-06: certificate request ...");
	                // Blocks on the request task; the step runs synchronously and returns an
	                // already completed task at the end.
	                result = certificateRequest.RequestCertificate().Result;
	                Trace(ShowCA, "M4990-06: certificate received, load credential ...");

	                ISecurityContext securityContext = protection.OpenCredential(result);
	                CredentialParameters parameters = new CredentialParameters();
	                // The file is named after the credential's user name, e.g. a user name of
	                // repo1 gives repo1.pfx.
	                parameters.FileName = securityContext.UserName + ".pfx";
	                parameters.SecurityDirectory = this.Configurator.WorkingDirectory;
	                parameters.Password = PasswordFactory.FromPlainText(string.Empty);
	                Trace(ShowCA, "M4990-06: credential " + securityContext.UserName.Quote() + " save ...", parameters.ToDebugString(), securityContext.ToDebugString());
	                protection.Save(securityContext, parameters);

	                // The save parameters travel with the context under the key "parameters"
	                // before it is handed to CertificateInstalled.
	                securityContext.SetAttribute("parameters", parameters);
	                Trace(true, LogSeverity.Notice, "M4990-06: credential acquisition completed.", securityContext.ToDebugString());

	                Configurator.CertificateInstalled(securityContext);
				}
			}
            catch (System.Exception error)
            {
                error = error.PruneToSignificant();
                throw new System.ApplicationException($"E4990-07: credential acquisition failed.", error);
            }
            finally
            {
                if (certificateRequest != null)
                    certificateRequest.Dispose();
            }
            return Task.FromResult(0);
		}

		/// <summary>
		/// Round-trips the collection through an in-memory PFX so its keys are imported again with
		/// PersistKeySet and MachineKeySet, plus Exportable when asked. The PFX password is Base32
		/// text of 32 random bytes from RandomNumberGenerator and exists only for this call.
		/// </summary>
		private X509Certificate2Collection ReloadViaPfxWithChain(X509Certificate2Collection argument,bool exportable = false)
		{
			// 🔥 generate cryptographically secure temp password
			byte[] buffer = new byte[32];
			using (var rng = RandomNumberGenerator.Create())
			    rng.GetBytes(buffer);

			string tempPassword = buffer.ToBase32();
			byte[] pfxBytes = argument.Export( X509ContentType.Pfx, tempPassword );

			X509KeyStorageFlags flags = X509KeyStorageFlags.PersistKeySet;
			flags |= X509KeyStorageFlags.MachineKeySet;
			flags |= exportable ? X509KeyStorageFlags.Exportable : 0;
			X509Certificate2Collection reloaded = new X509Certificate2Collection();
			reloaded.Import( pfxBytes, tempPassword, flags );

			return reloaded;
		}

	}
}
