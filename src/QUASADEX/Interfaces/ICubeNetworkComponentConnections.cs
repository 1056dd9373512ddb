using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Commands.Cube.Results;
using QUASADEX.Commands.Cube;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    ///  This provides an interface to manage network adapters.
    ///  It is Cube's IOPort equivalent, with the specialization of
    ///  <seealso cref="ICubeNetworkAdapter"/> for communication.
    /// </summary>
    public interface ICubeNetworkComponentConnections : ICubeNetworkComponent
    {
        #region Members

        /// <summary>
        /// One status record per connection.
        /// </summary>
        IEnumerable<CubeNetworkConnectionStatus> GetConnectionStatus();

        #endregion
    }
}
