/*
 * Declares one empty marker class that derives from InstallationTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class ScriptInstallationTraceFlag : InstallationTraceFlag
	{
		public ScriptInstallationTraceFlag()
		{
		}
	}
}
