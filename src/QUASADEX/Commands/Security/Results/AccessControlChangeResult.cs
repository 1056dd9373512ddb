/*
 * Records which object an access-control change affected and the state that resulted.
 */
using QUASADEX;

namespace QUASADEX.Commands.Security.Results
{
	public class AccessControlChangeResult
	{
		public object Affected;
		public ObjectState Disposition;
	}
}
