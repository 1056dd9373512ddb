namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Creates databases.
    /// </summary>
    public interface IDatabaseFactory
    {
    }
}
