namespace QUASADEX.Interfaces.Internal
{
    /// <summary>
    /// A domain state that can accept a storage.
    /// </summary>
    public interface ICanAcceptStorage
    {
    }
}
