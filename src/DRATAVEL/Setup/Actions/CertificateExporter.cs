/*
 * Writes the configurator's current credential to FileName through Configurator.Protection,
 * protected by Password converted from plain text; with no credential loaded it only logs an error
 * and completes without throwing.
 */
#define TRACE
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Common;
using Common.Data;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using Platform.Services;
using Platform.Services.Data;
using DRATAVEL.Setup.Abstract;

namespace DRATAVEL.Setup.Actions
{
	/// <summary>
	/// Action to export the credential for transport to other devices.
	/// </summary>
	class CertificateExporter:ConfiguratorAction
	{
		public String FileName
		{get; set;}
		public String Password
		{get; set;}

		/// <summary>
		/// Perform the action.
		/// </summary>
		protected override Task ExecuteOverride()
		{
			var cx=Configurator.Credential;
			if(cx!=null) {
				var params1=new CredentialParameters();
				params1.FileName=FileName;
				params1.Password=global::Security.PasswordFactory.FromPlainText(Password);
				Configurator.Protection.Save(cx, params1);
			}
			else {
				Trace(true, LogSeverity.Error, "E5025-04: credential unavailable.");
			}
			// All work is synchronous, so an already completed task is returned.
			return Task.FromResult(0);
		}
	}
}
