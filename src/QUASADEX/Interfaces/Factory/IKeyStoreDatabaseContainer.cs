namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// A key-store container over a local key store manager.
    /// </summary>
    public interface IKeyStoreDatabaseContainer : IKeyStoreContainerHandle
    {
    }
}
