/*
 * A router command holding an untyped target and router, with no syntax attribute or behavior of
 * its own.
 */
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Routing
	{
	public class RouterRegisterCommand : RouterCommand
        {
		#region Public Fields

		public object Target;
		public object Router;

		#endregion Public Fields

		#region Public Constructors

		#endregion Public Constructors
		}
	}
