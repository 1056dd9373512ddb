using System.Threading.Tasks;

using Common;
using Common.Shell;

using DORLERIA;
using DORLERIA.Repositories.Data;
using DORLERIA.Shell;

using DRATAVEL.Configuration;
using DRATAVEL.Setup.Data;

using DORLERIA.Security;
using Security.Context;

namespace DRATAVEL.Setup.Abstract
{
	/// <summary>
	/// What a configurator offers to its setup actions and input states: the parameters being
	/// edited, the repository they describe, and console output.
	/// </summary>
	internal interface IConfiguratorToAction
	{
		CUBEConfigurationParameters P { get; }

		IRepositoryLocator Repository { get; }

		DORLERIAShellProgram Shell { get; }

		PfxProtectionService Protection { get; }

		string WorkingDirectory { get; }

		string ConfigurationFileName { get; }

		ISecurityContext Credential { get; }

		string RepositoryName { get; }

		string RepositoryLocation { get; }

		int ServerPort { get; }

		bool IsProcessElevated { get; }

		string CommonName { get; }

		string ServiceDisplayName { get; }

		InteractiveConsoleHelper ConsoleHelper { get; }

		/// <summary>
		/// The result of the last assessment; the menus offer their choices by it.
		/// </summary>
		AssessmentStatus Status { get; }

		void Trace(bool condition, string message, params object[] data);

		void Warning(string message, params object[] data);

		void Warning(bool condition, string message, params object[] data);

		void Error(string message, params object[] data);

		void ConfigurationSummary();

		void ConfigurationValidate();

		void PlatformSummary();

		void CertificatePrint();

		bool ParametersAreComplete();

		Task<RepositorySessionStatus> RepositoryConnect(bool tryOpenCredential);

		void ReportCredential(ISecurityContext security);

		void CertificateInstalled(ISecurityContext security);

		void CaptureManifestPublished(IPublicationManifest manifest);
	}
}
