/*
 * Declares a marker class with no state; ScriptInstallationTraceFlag and StorageFactoryTraceFlag
 * derive from it.
 */
namespace QUASADEX.Diagnostics
{
	public class InstallationTraceFlag
	{
		public InstallationTraceFlag()
		{
		}
	}
}
