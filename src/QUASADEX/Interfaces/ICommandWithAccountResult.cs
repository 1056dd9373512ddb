using QUASADEX.Commands;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A command whose result is an account; the syntax of the next command can take it as input.
    /// </summary>
    public interface ICommandWithAccountResult : ICommandWithResult
    {
    }
}
