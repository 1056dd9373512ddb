namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// A key-store container reached through a remote execution target.
    /// </summary>
    public interface IKeyStoreTargetContainer : IKeyStoreContainerHandle
    {
    }
}
