using QUASADEX.Commands;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A command whose result is a log handle; the syntax of the next command can take it as input.
    /// </summary>
    public interface ICommandWithLogHandleResult : ICommandWithResult
    {
    }
}
