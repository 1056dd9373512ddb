namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the task commands of an execution target.
    /// </summary>
    public interface ITaskController
    {
    }
}
