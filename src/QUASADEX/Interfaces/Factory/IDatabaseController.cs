namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the database commands of an execution target.
    /// </summary>
    public interface IDatabaseController
    {
    }
}
