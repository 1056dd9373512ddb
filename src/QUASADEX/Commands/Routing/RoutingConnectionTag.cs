namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Accesses the routing connection properties.
	/// </summary>
	public class RoutingConnectionTag
		{
		/// <summary>
		/// Initializes a new instance of the RoutingConnectionTag class.
		/// </summary>
		public RoutingConnectionTag()
			{
			}
		}
	}
