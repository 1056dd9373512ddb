using System.Collections.Generic;
using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Represents the command to connect a session to one or more endpoint locations.
	/// </summary>
	[SyntaxSpecification(@"
        {
            TAG . SetTag() .
        |
            TargetLocator . AddLocation($) .
        |
            ON ExpressionSyntax . AddNetwork($) . 
        |
            FOR ServiceSpecifier . RequestedService = $ .
        |
            AS IdentitySpecifier . Credential = $ .
        }
    ")]
	public class RouterConnectCommand : RouterCommand, ICommandWithResult, ICommandWithTargetResult
		{
		#region Private Methods

		/*! Adds the specified target locator. */
		/// <param name="locator">A target locator object.</param>
		private void AddLocation(object locator) => Locations.Add(locator);

		/*! Adds the connection network. */
		/// <param name="network">A network interface identifier.</param>
		private void AddNetwork(object network) => Networks.Add(network);

		/*! Sets the connection tag. */
		private void SetTag() => Tag = new RoutingConnectionTag();

		#endregion Private Methods

		#region Public Fields

		/// <summary>
		/// Not assigned by the grammar; the connect syntax offers no clause for it.
		/// </summary>
		public object Router;

		/*! The list of target locations. */
		public List<object> Locations = new List<object>();

		/*! The list of network interface expressions. */
		public List<object> Networks = new List<object>();

		/*! The optional connection tag. */
		public RoutingConnectionTag Tag;

		/*! The requested end-point service. */
		public ServiceSpecifier RequestedService;

		/*! The target identity. */
		public object Credential;

		#endregion Public Fields

		#region Public Methods

		/// <summary>
		/// Adds a target location to the command.
		/// </summary>
		/// <param name="argument">An instance of TargetLocator class.</param>
		public RouterConnectCommand WithLocation(object argument)
			{
			// Goes through the same path the parser uses, so locations added in code and parsed
			// locations share one list and keep their order.
			AddLocation(argument);
			// Returning this allows chained calls such as WithLocation(a).WithLocation(b).
			return this;
			}

		#endregion Public Methods
		}
	}
