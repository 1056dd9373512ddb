namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An operation that runs in an execution context.
    /// </summary>
    public interface IExecutionContextOperation
    {
    }
}
