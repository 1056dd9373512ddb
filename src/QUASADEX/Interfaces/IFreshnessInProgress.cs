namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Marks a freshness state whose request is still pending.
    /// </summary>
    public interface IFreshnessInProgress
    {
    }
}
