namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the key store commands of an execution target.
    /// </summary>
    public interface IKeyStoreController
    {
    }
}
