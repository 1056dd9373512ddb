using QUASADEX.Commands.Server;
using QUASADEX.Commands.Session;
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents the result of a router lookup command.
	/// </summary>
	public class RouterLookupResult
		{
		/// <summary>
		/// Accesses the target session instance.
		/// </summary>
		public object Session;

		/// <summary>
		/// Accesses the AC instance.
		/// </summary>
		public object AC;
		}
	}
