namespace QUASADEX.Interfaces.Internal
{
    /// <summary>
    /// A domain state that is ready.
    /// </summary>
    public interface IReadyState
    {
    }
}
