namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A handle to the storage of a repository.
    /// </summary>
    public interface IRepositoryStorageHandle
    {
    }
}
