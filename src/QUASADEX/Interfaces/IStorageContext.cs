namespace QUASADEX.Interfaces
{
    /// <summary>
    /// The context a storage stream is created in.
    /// </summary>
    public interface IStorageContext
    {
    }
}
