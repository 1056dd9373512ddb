namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the log commands of an execution target.
    /// </summary>
    public interface ILogController
    {
    }
}
