namespace QUASADEX.Interfaces.Internal
{
    /// <summary>
    /// A domain state that can start a search.
    /// </summary>
    public interface ICanInitiateSearch
    {
    }
}
