namespace QUASADEX.Commands
{
    /// <summary>
    /// A command that gives a result, which the next command of a pipeline can take as its input.
    /// </summary>
    public interface ICommandWithResult
    {
    }
}
