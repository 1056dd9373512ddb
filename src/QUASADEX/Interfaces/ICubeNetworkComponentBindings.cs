using QUASADEX;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    ///  This provides an interface to manage network adapters.
    ///  It is Cube's IOPort equivalent, with the specialization of
    ///  <seealso cref="ICubeNetworkAdapter"/> for communication.
    /// </summary>
    public interface ICubeNetworkComponentBindings : ICubeNetworkComponent
    {
        #region Members

        /// <summary>
        /// Binds the component to a network adapter.
        /// </summary>
        void BindToAdapter(ICubeNetworkAdapter adapter);

        #endregion
    }
}
