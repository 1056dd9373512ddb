using QUASADEX.Attributes;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Represents a command to look up a route.
	/// </summary>
	public class RouterLookupRouteCommand : RouterCommand
        {
		/// <summary>
		/// Accesses the lookup argument.
		/// </summary>
		public object Argument;
        }
	}
