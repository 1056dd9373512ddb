/*
 * Holds one virtual object's path, URI, handle kind and implementation for listing.
 */
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	public class VirtualObjectInfoResult
	{
		public string VPath;
		public string URI;

		public object HandleKind;
		public object Implementation;
	}
}
