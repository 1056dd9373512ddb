using System.Collections.Generic;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using QUASADEX.Serialization;
using Common;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Represents the command to configure a target router instance.
	/// </summary>
	[SyntaxSpecification(@"
        {
            BIND NetworkEndPointDescriptor . AddEndPoint($) .
        |
            AS IdentitySpecifier . Identity = $ .
        |
            CONNECT TargetLocator . AddLocation($) .
        |
            LEVEL RouterLevel . Level = $ .
        |
            BROADCAST . IsBroadcast = 1 .
        }
    ")]
	public class RouterConfigureCommand : RouterCommand, ICommandWithResult
		{
		#region Private Methods

		/// <summary>
		/// Adds the specified network endpoint specifier.
		/// </summary>
		/// <param name="ep">A network endpoint descriptor.</param>
		private void AddEndPoint(object ep)
			{
			// Repeated BIND clauses accumulate here in parse order; none is replaced.
			EndPoints.Add(ep);
			}

		/// <summary>
		/// Adds the specified target location specifier.
		/// </summary>
		/// <param name="locator">A target locator.</param>
		private void AddLocation(object locator)
			{
			// Repeated CONNECT clauses accumulate in parse order, so duplicates are kept.
			Locations.Add(locator);
			}

		#endregion Private Methods

		#region Public Fields

		/// <summary>
		/// The grammar never assigns Router, so it stays null unless set in code.
		/// </summary>
		public object Router;

		/// <summary>
		/// A later AS clause overwrites an earlier one.
		/// </summary>
		public object Identity;

		/// <summary>
		/// Starts empty so AddEndPoint can append without a null check.
		/// </summary>
		public List<object> EndPoints = new List<object>();

		public List<object> Locations = new List<object>();

		/// <summary>
		/// Holds one of the RouterLevel subclasses; null when no LEVEL clause is given.
		/// </summary>
		public RouterLevel Level;

		/// <summary>
		/// The BROADCAST clause assigns to this field.
		/// </summary>
		public bool IsBroadcast;

		#endregion Public Fields
		}
	}
