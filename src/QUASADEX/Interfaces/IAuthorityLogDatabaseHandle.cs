namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An authority log kept in a database.
    /// </summary>
    public interface IAuthorityLogDatabaseHandle
    {
    }
}
