using QUASADEX.Attributes;
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents the result of the 'router status' command.
	/// </summary>
	[HtmlConverter("RouterStatusToHtmlConverter")]
	public class RouterStatusResult
		{
		/// <summary>
		/// Gets the total number of calls executed.
		/// </summary>
		public int TotalCallCount;

		/// <summary>
		/// Gets the number of calls being executed.
		/// </summary>
		public int ActiveCallCount;

		/// <summary>
		/// Accesses the router's hop-count level.
		/// </summary>
		public RouterLevel Level;

		/// <summary>
		/// The collection of adapters.
		/// </summary>
		public RouterAdapterInfoCollection Adapters;

		/// <summary>
		/// Accesses the collection of route information.
		/// </summary>
		public RouterRouteInfoCollection Routes;

		/// <summary>
		/// Accesses the collection of session information.
		/// </summary>
		public RouterSessionInfoCollection Sessions;
		}
	}
