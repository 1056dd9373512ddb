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
    public interface ICubeNetworkComponentTermination : ICubeNetworkComponent
    {
        #region Members

        /// <summary>
        /// Terminates the component.
        /// </summary>
        void Terminate();

        #endregion
    }
}
