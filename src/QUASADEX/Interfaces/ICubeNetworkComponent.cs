using System;

using Communication.Interfaces;
using Security;

using QUASADEX;
using QUASADEX.Commands;

using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
    /// <summary>
    ///  This provides an interface to manage network adapters.
    ///  It is Cube's IOPort equivalent, with the specialization of
    ///  <seealso cref="ICubeNetworkAdapter"/> for communication.
    /// </summary>
    public interface ICubeNetworkComponent : IObjectWithExecutionTarget, IObjectWithURI
    {
        #region Members

        /// <summary>
        /// Backreference to the  Cube component adapter
        /// </summary>
        ICubeNetworkAdapter Adapter { get; }

        /// <summary>
        /// Contingent and logical address identify the component in the network.
        /// </summary>
        string Contingent { get; }

        string Name { get; }

        byte[] LogicalAddress { get; }

        /// <summary>
        /// Holds the last error of the component.
        /// </summary>
        Exception Error { get; }

        #endregion
    }
}
