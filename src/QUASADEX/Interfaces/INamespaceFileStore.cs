namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A namespace store kept in an encrypted file stream.
    /// </summary>
    public interface INamespaceFileStore
    {
    }
}
