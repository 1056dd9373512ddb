using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Represents a command to bind a network endpoint.
	/// </summary>
	[SyntaxSpecification(@"
        TargetLocator . EndPoint = $ .
        [
            ON identifier-with-suffix . Router = Translate($) .
        ]
    ")]
	public class RouterBindCommand : RouterCommand
		{
		#region Public Fields

		/// <summary>
		/// Gets the binding context identifier.
		/// </summary>
		public object Router;

		/// <summary>
		/// Gets the network endpoint descriptor.
		/// </summary>
		public string EndPoint;

		#endregion Public Fields
		}
	}
