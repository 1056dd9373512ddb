namespace QUASADEX.Database
{
    /// <summary>
    /// Builds the SQL query of a record set request.
    /// </summary>
    public class SqlQueryBuilder
    {
    }
}
