namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// IRoutingTableNotify
    ///
    /// <summary>
    /// Defines a callback interface for an object that uses
    /// IRoutingTable.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IRoutingTableNotify {
        /// <summary>
        /// Called after a route in the table has been updated.
        /// </summary>
        void OnRouteUpdated(object sender, IRoutingEntry route);
    }
}
