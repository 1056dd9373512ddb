using System;

using QUASADEX;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    ///  This provides an interface to manage network adapters.
    ///  It is Cube's IOPort equivalent, with the specialization of
    ///  <seealso cref="ICubeNetworkAdapter"/> for communication.
    /// </summary>
    public interface ICubeNetworkComponentEvents : ICubeNetworkComponent
    {
        #region Members

        /// <summary>
        /// Raised when the component changes.
        /// </summary>
        event EventHandler OnComponentChanged;

        #endregion
    }
}
