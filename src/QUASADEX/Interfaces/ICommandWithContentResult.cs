using QUASADEX.Commands;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A command whose result is content; the syntax of the next command can take it as input.
    /// </summary>
    public interface ICommandWithContentResult : ICommandWithResult
    {
    }
}
