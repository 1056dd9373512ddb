using QUASADEX.Attributes;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Represents a command to report on the status of a router instance.
	/// </summary>
	[SyntaxSpecification(@"
        {
            ON identifier-with-suffix . Router = Translate($) .
        }
    ")]
	public class RouterStatusCommand : RouterCommand
		{
		#region Public Fields

		/// <summary>
		/// Gets the binding context identifier.
		/// </summary>
		public object Router;

		#endregion Public Fields
		}
	}
