#region -- using --

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

using Common;
using Common.Shell;
using Common.Stateful;

using DORLERIA;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Security;
using DORLERIA.Shell;

using DRATAVEL.Configuration;
using DRATAVEL.Diagnostics;
using DRATAVEL.Security;
using DRATAVEL.Setup.Data;

using Security.Context;

#endregion

namespace DRATAVEL.Setup.Abstract
{
	/// <summary>
	/// Base of the interactive configurators: holds the parameters being edited, reads and writes
	/// them as the configuration file's appSettings, and connects to the repository they describe.
	/// </summary>
	internal abstract class ConfiguratorBase : StatefulObject, IRepositoryConfigurator, IConfiguratorToAction
	{
		/// <summary>
		/// The parameters as last read or written, to tell whether P was changed.
		/// </summary>
		private CUBEConfigurationParameters _saved = new CUBEConfigurationParameters();

		private readonly Lazy<DORLERIAShellProgram> _shell;

		/// <summary>
		/// Parameters that must be given before the repository can run.
		/// </summary>
		private static readonly string[] RequiredParameters = { "HostName", "DatabaseCatalogName", "DataDirectory", "ServiceName" };

		protected ConfiguratorBase()
		{
			_shell = new Lazy<DORLERIAShellProgram>(ValidateShell);
		}

		public abstract Task Start();

		// *****************************************************************************
		// ***     Parameters                                                        ***
		// *****************************************************************************
		#region Parameters

		public string WorkingDirectory { get; set; }

		public string ConfigurationFileName { get; set; }

		public PfxProtectionService Protection { get; set; }

		public CUBEConfigurationParameters P { get; private set; } = new CUBEConfigurationParameters();

		public ISecurityContext Credential { get; private set; }

		public IPublicationManifest ManifestPublished { get; private set; }

		/// <summary>
		/// The name of the program, used for default names.
		/// </summary>
		public string CommonName => Assembly.GetEntryAssembly()?.GetName().Name ?? "CUHO";

		public string RepositoryName => P.RepositoryName ?? P.HostName;

		/// <summary>
		/// The HTTP port, 4712 unless RepositoryLocalHttpPort names another.
		/// </summary>
		public int ServerPort => int.TryParse(P.RepositoryLocalHttpPort, out var port) ? port : 4712;

		public string RepositoryLocation => "https://" + P.HostName + ":" + ServerPort + "/";

		public string ServiceDisplayName => P.ServiceDisplayName;

		public bool IsProcessElevated => PlatformHelper.IsProcessElevated();

		public IRepositoryLocator Repository => RepositoryManager.Lookup(RepositoryLocation);

		public DORLERIAShellProgram Shell => _shell.Value;

		public InteractiveConsoleHelper ConsoleHelper { get; } = new InteractiveConsoleHelper();

		public AssessmentStatus Status { get; protected set; }

		protected override bool Verbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELConfiguratorTraceFlag));

		protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DRATAVELConfiguratorEventsTraceFlag));

		private string ConfigurationPath => Path.Combine(WorkingDirectory ?? Directory.GetCurrentDirectory(), ConfigurationFileName ?? "default.config");

		private DORLERIAShellProgram ValidateShell()
		{
			var shell = new DORLERIAShellProgram();
			shell.Security = Credential;
			shell.DefaultRepository = Repository;
			shell.IsSilent = true;
			return shell;
		}

		/// <summary>
		/// Reads the configuration file, when there is one, into P.
		/// </summary>
		protected void ConfigurationDetect()
		{
			var p = CubeRepositoryConfigurationHelper.LoadConfigurationParameters(ConfigurationPath, false);
			p.WorkingDirectory = p.WorkingDirectory ?? WorkingDirectory;
			ParametersCapture(p);
			Trace(Verbose, "M4985-21: configuration " + ConfigurationPath.Quote() + " read.");
		}

		/// <summary>
		/// Writes the given parameters as the appSettings of the configuration file.
		/// </summary>
		protected void ConfigurationWrite()
		{
			var dom = new XmlDocument();
			var settings = dom.AppendChild(dom.CreateElement("configuration")).AppendChild(dom.CreateElement("appSettings"));

			foreach (var member in typeof(CUBEConfigurationParameters).GetDataMembers())
			{
				if (member.GetValue(P) is string value)
				{
					var add = (XmlElement)settings.AppendChild(dom.CreateElement("add"));
					add.SetAttribute("key", member.Name);
					add.SetAttribute("value", value);
				}
			}

			dom.Save(ConfigurationPath);
			_saved = Copy(P);
			Print("M4985-22: configuration " + ConfigurationPath.Quote() + " saved.");
		}

		protected string GetConfigurationFileName() => ConfigurationPath;

		/// <summary>
		/// Takes the given parameters as the ones read.
		/// </summary>
		protected void ParametersCapture(CUBEConfigurationParameters p)
		{
			P = p;
			_saved = Copy(p);
		}

		protected void ParametersSaveWhenModified()
		{
			if (ParametersAreModified())
			{
				ConfigurationWrite();
			}
		}

		protected bool ParametersAreModified()
			=> typeof(CUBEConfigurationParameters).GetDataMembers().Any(m => !Equals(m.GetValue(P), m.GetValue(_saved)));

		public bool ParametersAreComplete() => !MissingParameters().Any();

		private string[] MissingParameters()
			=> typeof(CUBEConfigurationParameters).GetDataMembers().Where(m => RequiredParameters.Contains(m.Name) && m.GetValue(P) == null).Select(m => m.Name).ToArray();

		private static CUBEConfigurationParameters Copy(CUBEConfigurationParameters p)
		{
			var result = new CUBEConfigurationParameters();
			foreach (var member in typeof(CUBEConfigurationParameters).GetDataMembers())
			{
				member.SetValue(result, member.GetValue(p));
			}
			return result;
		}

		#endregion

		// *****************************************************************************
		// ***     Credential and repository                                         ***
		// *****************************************************************************
		#region Credential and repository

		protected void CredentialSet(ISecurityContext credential)
		{
			Credential = credential;
		}

		/// <summary>
		/// The RepositoryCertificate value that finds the credential again: the PFX file the setup
		/// actions saved it to ("name.pfx:plain:password", relative to the working directory), else
		/// its hash in the certificate store.
		/// </summary>
		protected string GetRepositoryCertificateParameter()
		{
			string password = null;
			if (Credential is PfxSecurityCredential pfx && pfx.Parameters?.FileName is string file && pfx.Parameters.Password?.GetPlainText(out password) != false)
				return file + ":plain:" + password;
			return "certhash:" + Credential.GetCertHashString();
		}

		public void ReportCredential(ISecurityContext security)
		{
			if (security != null)
			{
				CredentialSet(security);
			}
			Trace(Verbose, "M5013-21: repository credential " + (security?.UserName.Quote() ?? "unavailable") + ".");
		}

		public void CertificateInstalled(ISecurityContext security) => QueueEvent(new CertificateInstalledEvent(security));

		public void CaptureManifestPublished(IPublicationManifest manifest) => ManifestPublished = manifest;

		/// <summary>
		/// Asks the configured repository for its status, under the repository credential when
		/// tryOpenCredential is set and one can be opened.
		/// </summary>
		public async Task<RepositorySessionStatus> RepositoryConnect(bool tryOpenCredential)
		{
			ISecurityContext security = null;

			if (tryOpenCredential)
			{
				security = Credential ?? ((P.RepositoryCertificate != null) ? HostCertificateLoader.OpenCredential(Protection, P.RepositoryCertificate, WorkingDirectory) : null);
			}

			var status = await Repository.GetStatus(security);
			Print("M5004-22: repository " + RepositoryLocation.Quote() + (status.IsConnected ? " connected." : " NOT connected."));
			return status;
		}

		#endregion

		// *****************************************************************************
		// ***     Console output                                                    ***
		// *****************************************************************************
		#region Console output

		public new void Trace(bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.Create(LogSeverity.Verbose).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		public new void Warning(string message, params object[] data) => Warning(true, message, data);

		public new void Warning(bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.Create(LogSeverity.Warning).WithHeader(message).WithData(data).Submit();
			}
		}

		public void Error(string message, params object[] data)
		{
			Log.Create(LogSeverity.Error).WithHeader(message).WithData(data).Submit();
		}

		protected void Print(string message)
		{
			Log.Create(LogSeverity.Report).WithHeader(message).Submit();
		}

		public void ConfigurationSummary()
		{
			var text = new StringBuilder();
			foreach (var member in typeof(CUBEConfigurationParameters).GetDataMembers())
			{
				if (member.GetValue(P) is string value)
				{
					text.AppendLine(member.Name + " = " + (member.Name.Contains("Password") ? "*****" : value));
				}
			}
			ConsoleHelper.PrintBox(text.ToString(), "Configuration " + ConfigurationPath, LogSeverity.Notice).Wait();
		}

		public void ConfigurationValidate()
		{
			var missing = MissingParameters();
			if (missing.Any())
			{
				Warning("W4985-24: configuration incomplete, missing " + missing.ToSeparatorList(", ") + ".");
			}
			else
			{
				Print("M4985-25: configuration complete.");
			}
		}

		public void PlatformSummary()
		{
			var text = new StringBuilder();
			text.AppendLine("Machine = " + Environment.MachineName);
			text.AppendLine("Operating system = " + Environment.OSVersion);
			text.AppendLine("Runtime = " + Environment.Version);
			text.AppendLine("Working directory = " + (WorkingDirectory ?? Directory.GetCurrentDirectory()));
			text.AppendLine("Elevated = " + IsProcessElevated);
			ConsoleHelper.PrintBox(text.ToString(), "Platform", LogSeverity.Notice).Wait();
		}

		public void CertificatePrint()
		{
			var text = new StringBuilder();
			var certificate = Credential?.GetX509Certificate2(false);
			if (certificate != null)
			{
				text.AppendLine("Subject = " + certificate.Subject);
				text.AppendLine("Issuer = " + certificate.Issuer);
				text.AppendLine("Key identifier = " + Credential.KeyIdentifier);
				text.AppendLine("Hash = " + certificate.GetCertHashString());
				text.AppendLine("Valid = " + certificate.NotBefore.ToString("u") + " - " + certificate.NotAfter.ToString("u"));
			}
			else
			{
				text.AppendLine("No repository certificate.");
			}
			ConsoleHelper.PrintBox(text.ToString(), "Repository Certificate", LogSeverity.Notice).Wait();
		}

		protected void AssessmentStatusPrint(AssessmentStatus status)
		{
			var text = new StringBuilder();
			foreach (var field in typeof(AssessmentStatus).GetFields())
			{
				text.AppendLine(field.Name + " = " + field.GetValue(status));
			}
			ConsoleHelper.PrintBox(text.ToString(), "Assessment", LogSeverity.Notice).Wait();
		}

		#endregion

		/// <summary>
		/// Starts the configurator; completes when it reaches its conclusion.
		/// </summary>
		protected class StartEvent : WaitableEventTaskBase<int>
		{
		}

		protected class ErrorEvent : EventBase
		{
			public Exception Error { get; }

			public ErrorEvent(Exception error)
			{
				Error = error;
			}
		}

		protected class CertificateInstalledEvent : EventBase
		{
			public ISecurityContext Credential { get; }

			public CertificateInstalledEvent(ISecurityContext credential)
			{
				Credential = credential;
			}
		}
	}
}
