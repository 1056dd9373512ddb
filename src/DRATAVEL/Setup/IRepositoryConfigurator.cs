using System.Threading.Tasks;

using DORLERIA.Security;

namespace DRATAVEL.Setup
{
	/// <summary>
	/// The interactive setup the host program runs for its "setup" command.
	/// </summary>
	public interface IRepositoryConfigurator
	{
		string WorkingDirectory { get; set; }

		string ConfigurationFileName { get; set; }

		PfxProtectionService Protection { get; set; }

		/// <summary>
		/// Completes when the setup reaches its conclusion.
		/// </summary>
		Task Start();
	}
}
