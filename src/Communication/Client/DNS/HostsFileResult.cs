/*
 * IPHostEntry with an added WasMapped flag; only code in this assembly can create one or set the
 * flag.
 */
namespace Communication.Client.DNS
{
	using System.Net;

	// ---------------------------------------------------------------------------
	public class HostsFileResult : IPHostEntry
	{
		internal HostsFileResult()
		{

		}

		public bool WasMapped { get; internal set; }
	}
}
