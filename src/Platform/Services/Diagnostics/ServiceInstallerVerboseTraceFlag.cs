/*
 * Declares a marker class with no state; its constructor does nothing.
 */
namespace Platform.Services.Diagnostics
{
	public class ServiceInstallerVerboseTraceFlag
	{
		public ServiceInstallerVerboseTraceFlag()
		{
		}
	}
}
