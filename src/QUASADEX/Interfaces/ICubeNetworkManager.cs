using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Commands.Cube.Results;


using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    ///  This provides an interface to manage network adapters.
    ///  It is Cube's IOPort equivalent, with the specialization of
    ///  <seealso cref="ICubeNetworkAdapter"/> for communication.
    /// </summary>
    public interface ICubeNetworkManager : IHandle
    {
        #region Properties
        #endregion

        #region Methods

        /// <summary>
        /// Components registered with the manager.
        /// </summary>
        IEnumerable<ICubeNetworkComponent> Components { get; }

        void Register(ICubeNetworkComponent component);

        /// <summary>
        /// Each Unregister should pair with an earlier Register of the same component.
        /// </summary>
        void Unregister(ICubeNetworkComponent component);

        /// <summary>
        /// Ugly atomic call to obtain an existing connection if it exists
        ///
        /// This perfirms ToString on the sender object and uses it
        /// as key to lookup the ticket
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ticket"></param>
        /// <returns></returns>
        bool TryGetExistingTicket(object sender, out object ticket);

        /// <summary>
        /// Collects the status of the managed network.
        /// </summary>
        CubeNetworkStatusResult GetStatusCollection();

        #endregion
    }

}
