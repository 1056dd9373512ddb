namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// A logical route that terminates at a locally attached network node.
	/// </summary>
	public interface ILocalRoute : ILogicalRoute
	{
		/// <summary>
		/// The local node served by the route.
		/// </summary>
		INetworkNode Node {
			// Messages taking this route are handed to this node rather than forwarded.
			get;
		}
	}
}
