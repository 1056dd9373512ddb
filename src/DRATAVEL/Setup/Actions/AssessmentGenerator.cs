/*
 * Runs a one-pass health check of the repository setup and records each finding in a fresh
 * AssessmentStatus. ExecuteOverride checks in a fixed order: configuration completeness and
 * elevation, then the credential, the database provider, DNS resolution of the host name, the
 * operating system service and the repository connection. The manifest, public access and voucher
 * checks run only once a connection works and a credential was opened. Most failures are logged as
 * warnings and leave their flag false instead of aborting the run. GetIndication then reduces the
 * flags to the first blocking setup step.
 */
#define xTRACE
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Common;
using Common.Data;
using DORLERIA;
using DORLERIA.Shell;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Model;
using DORLERIA.Manifest;
using DORLERIA.Publications.Data;
using DORLERIA.Security;
using DORLERIA.Security.Abstract;
using DORLERIA.Repositories.Data;
using Platform.Services;
using Platform.Services.Data;
using Security.Context;
using Security.P4989;
using Security.P4363;
using DRATAVEL.Setup.Abstract;
using DRATAVEL.Setup.Data;
using DRATAVEL.Configuration;
using SQL2DB;
using DRATAVEL.Diagnostics;

namespace DRATAVEL.Setup.Actions
{
	/// <summary>
	/// Action to assess the infrastructure status of DRATAVEL using the configuration UI.
	/// </summary>
	class AssessmentGenerator: ConfiguratorAction
	{
		/// <summary>
		/// A new instance is assigned on every run, so callers read it only after the action has
		/// completed.
		/// </summary>
		public AssessmentStatus Status
		{get; private set;}

		/// <summary>
		/// Perform the action.
		/// </summary>
		protected override async Task ExecuteOverride()
		{
			Status=new AssessmentStatus();
			Status.IsConfigurationValid=Configurator.ParametersAreComplete();
			Status.IsElevationActive=Configurator.IsProcessElevated;
			ISecurityContext security;
			// A failure while opening the credential is only logged; security becomes null and the
			// certificate fields keep their default false and null values.
			try {
				security=TryOpenCredential();
				Status.IsCertificateAvailable=(security!=null);
				// With no credential the trusted-name flag falls back to false and the key
				// identifier stays null.
				Status.IsCertificateTrustedName=security?.IsTrustedName??false;
				Status.RepositoryKeyIdentifier=security?.KeyIdentifier;
			}
			catch(Exception ex) {
				Log.CreateWarning().WithHeader("W5013-20: credential acquisition error: "+ex.Message).WithExceptionData(ex).Submit();
				security=null;
			}
			// Called even when security is null, so the configurator also learns that no
			// credential could be opened.
			Configurator.ReportCredential(security);

			Status.IsDatabaseAvailable=await CheckDatabase();

			// A null entry, from a missing HostName or a failed lookup, leaves IsHostNameResolved
			// false.
			var edns=TryGetDnsEntry();
			if(edns!=null) {
				// Resolution counts only if at least one address came back.
				Status.IsHostNameResolved=(edns.AddressList.Length!=0);
			}

			// Without a configured service name, both service flags stay false.
			var sname=P.ServiceName;
			if(sname!=null) {
				var installer=new ServiceInstallerFactory();
				var sstatus=ServiceInstallerFactory.GetServiceInstaller().QueryStatus(sname);
				Status.IsServiceInstalled=sstatus.IsInstalled;
				Status.IsServiceRunning=sstatus.IsRunning;
			}
			// The connection is tried only while the service runs, unless the trace flag type is
			// enabled to force the attempt anyway.
			if(Status.IsServiceRunning || ClassTrace.IsTraceEnabled(typeof(DRATAVELIgnoreServiceRunningTraceFlag))) {
				var rstatus=await Configurator.RepositoryConnect(false);
				Status.IsConnectionWorking=rstatus.IsConnected;
			}

			// These four checks need both a working connection and an open credential; otherwise
			// they all remain false.
			if(Status.IsConnectionWorking==true && security!=null) {
				Status.IsUserManifestPublished=await IsUserManifestAvailable(security);
				Status.IsRepositoryManifestPublished=await IsRepositoryManifestAvailable(security);
				Status.IsPublicPostingEnabled=await IsPublicAccessGranted();
				Status.IsVoucherCodeEnabled=await IsVoucherCodeConfigured();
			}

			// Computed last, so it sees every flag set above.
			Status.Indication=GetIndication(Status);
		}
		private System.Net.IPHostEntry TryGetDnsEntry()
		{
			System.Net.IPHostEntry result;
			try {
				// A null HostName yields null without any lookup.
				result=(P.HostName!=null ? Dns.GetHostEntry(P.HostName) : null);
			}
			catch(Exception e) {
				// Lookup exceptions are reported as configurator warnings and not rethrown, so the
				// assessment goes on.
				Configurator.Warning("W5004-25: DNS name "+P.HostName.Quote()+" resolution error:\n"+e.ToSummaryString());
				result=null;
			}
			return result;
		}
		/// <summary>
		/// Determine whether the publication manifest exists for the user entity.
		/// </summary>
		private async Task<Boolean> IsUserManifestAvailable(ISecurityContext security)
		{
			IPublicationManifest manifest=default;
			var result=false;
			var shell=Configurator.Shell;
			// The user name serves both as the search keyword and as the identifier a matching
			// manifest must carry.
			var username=security.UserName;
			using(var ic=shell.CreateInstructionContext()) {
				var search=new SearchInstruction();
				search.Keywords.Add(username);
				search.Repositories.Add(Configurator.Repository);
				await search.ExecuteAsync(ic);
				foreach(var sma in search.Result.Manifests) {
					// Each search hit is resolved through the workspace manifest cache by its
					// content key; a hit with no cache entry is skipped.
					var mentry=await shell.Workspace.ManifestCache.GetSearchEntry(sma.ContentKey);
					if(mentry!=null) {
						manifest=mentry.Manifest;
					}
					// A match needs a User template and a PublicationIdentifier equal to the user
					// name, compared case-sensitively; the first match ends the search.
					if(manifest!=null && ManifestKind.User==manifest.Template && username.Equals(manifest.PublicationIdentifier)) {
						Trace(Verbose, "M5004-14: user manifest found:", manifest.ToDebugString());
						result=true;
						break;
					}
					// Clears the manifest so that a later hit whose cache entry is null cannot be
					// judged by the previous hit's manifest.
					manifest=null;
				}
			}
			return result;
		}
		/// <summary>
		/// Determine whether the publication manifest exists for the repository.
		/// </summary>
		private async Task<Boolean> IsRepositoryManifestAvailable(ISecurityContext security)
		{
			IPublicationManifest manifest=default;
			var result=false;
			var shell=Configurator.Shell;
			var repo=Configurator.Repository;
			var username=security.UserName;
			using(var ic=Configurator.Shell.CreateInstructionContext()) {
				var search=new SearchInstruction();
				search.Repositories.Add(repo);
				// The repository location is the search keyword; any hit whose template is
				// RepositoryManifest counts, with no further name check.
				search.Keywords.Add(((IRepository)repo).Location);
				await search.ExecuteAsync(ic);
				foreach(var sma in search.Result.Manifests) {
					var mentry=await shell.Workspace.ManifestCache.GetSearchEntry(sma.ContentKey);
					if(mentry!=null && (manifest=mentry.Manifest)!=null) {
						if(ManifestKind.RepositoryManifest==manifest.Template) {
							Trace(Verbose, "M5004-54: repository manifest found:", manifest.ToDebugString());
							result=true;
							break;
						}
					}
					manifest=null;
				}
			}
			return result;
		}
		private async Task<Boolean> IsPublicAccessGranted()
		{
			var result=false;
			try {
				// PublicAccess holds user names separated by semicolons, so "a;b" sends two names;
				// a null or empty value skips the inquiry and returns false.
				if(!String.IsNullOrEmpty(P.PublicAccess)) {
					var shell=Configurator.Shell;
					using(var ic=Configurator.Shell.CreateInstructionContext()) {
						var rc=new RepositoryControlInstruction();
						rc.UserNames.AddRange(P.PublicAccess.Split(';'));
						rc.Repository=Repository;
						rc.Action="inquire";
						await rc.ExecuteAsync(ic);
						var dom=rc.ResponseDom;
						if(dom!=null) {
							var re=dom.DocumentElement;
							Trace(Verbose, "M5004-22: access control information for "+P.PublicAccess.Quote()+" received:", re.OuterXml);

							// True only if the response holds result nodes for the name 'public'
							// with all three permissions; missing any one of them gives false.
							result=(re.SelectSingleNode("result[@name='public' and @permission='ContentRead']")!=null) &&
									(re.SelectSingleNode("result[@name='public' and @permission='AttachmentRead']")!=null) &&
									(re.SelectSingleNode("result[@name='public' and @permission='AttachmentWrite']")!=null);
						}
					}
				}
			}
			catch(Exception ex) {
				// Any failure is reported as a warning and the method returns false.
				Configurator.Warning("E5005-11: access control operation failed:", ex);
			}
			return result;
		}
		private async Task<Boolean> IsVoucherCodeConfigured()
		{
			var result=false;
			var shell=Configurator.Shell;
			try {
				// With no default voucher there is nothing to verify, so the check counts as
				// passed.
				if(P.VoucherCodeDefault!=null) {
					using(var ic=Configurator.Shell.CreateInstructionContext()) {
						var rc=new RepositoryControlInstruction();
				        rc.Action="voucher-inquiry";
				        rc.VoucherCode=P.VoucherCodeDefault;
				        rc.Repository=Repository;
				        await rc.ExecuteAsync(ic);
				        // One positive limit is enough: a QuotaLimit of 0 with a CapacityLimit of
				        // 10 still gives true.
				        result=(0L<rc.QuotaLimit || 0L<rc.CapacityLimit);
					}
				}
				else {
					result=true;
				}
			}
			catch(Exception ex) {
				Configurator.Warning("E5005-12: voucher inquiry operation failed:", ex);
			}
			return result;
		}
		private async Task<Boolean> CheckDatabase()
		{
			var result=false;
			// With no provider configured the database counts as unavailable and the driver is not
			// checked.
			if(P.DatabaseProvider!=null) {
				if(await CheckDatabaseDriver()) {
					result=true;
				}
			}
			return result;
		}
		private async Task<Boolean> CheckDatabaseDriver()
		{
			var result=false;

			// The provider name is upper-cased, so "vdb" and "VDB" take the same branch.
			switch(P.DatabaseProvider?.ToUpper()) {
				case "VDB":
					var libstat=await LibraryInstaller.Status;
					// VDB counts as available only if the library installer reports a version.
					if(libstat?.Version!=null) {
						Trace(Verbose, "M5006-08: database library version "+libstat.Version+" found.");
						result=true;
					}
					break;
				case "MSSQL":
					// MSSQL is accepted without any further check.
					result=true;
					break;
				default:
					// Unknown providers are logged as unchecked but still count as available.
					Trace(true, LogSeverity.Warning, "M5013-02: database provider "+P.DatabaseProvider.Quote()+" was not checked.");
					result=true;
					break;
			}
			return result;
		}
		private Boolean CheckDatabaseConnection()
		{
			var binding=Common.Data.DbConnectionFactory.GetBinding(P.GetConnectionString(true, null));
			using(var dcc=Common.Data.DbConnectionFactory.OpenContext(binding)) {
				dcc.PrepareSQL("select 1 + 2 * 3");
				var rc=(Int32)dcc.Command.ExecuteScalar();
				if(7!=rc) {
					throw new ApplicationException("E5013-13: database connection sanity check failed.");
				}
			}
			return true;
		}
		private AssessmentIndication GetIndication(AssessmentStatus status)
		{
			AssessmentIndication result;
			// The first failing condition wins, in setup order: a status that is elevated,
			// configured, resolved and has a certificate and an installed but stopped service
			// gives ServiceStart. Database, manifest, public access and voucher flags do not
			// affect the result.
			if(!status.IsElevationActive) {
				result=AssessmentIndication.ElevationRequired;
			}
			else if(!status.IsConfigurationValid) {
				result=AssessmentIndication.ConfigurationRequired;
			}
			else if(!status.IsHostNameResolved) {
				result=AssessmentIndication.DnsConfiguration;
			}
			else if(!status.IsCertificateAvailable) {
				result=AssessmentIndication.CertificateRequired;
			}
			else if(!status.IsServiceInstalled) {
				result=AssessmentIndication.ServiceInstall;
			}
			else if(!status.IsServiceRunning) {
				result=AssessmentIndication.ServiceStart;
			}
			else if(!status.IsConnectionWorking) {
				result=AssessmentIndication.ConnectionFails;
			}
			else {
				result=AssessmentIndication.ReadyToRun;
			}
			return result;
		}
	}
}
