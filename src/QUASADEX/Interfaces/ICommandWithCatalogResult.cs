using QUASADEX.Commands;

namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A command whose result is a catalog; the syntax of the next command can take it as input.
    /// </summary>
    public interface ICommandWithCatalogResult : ICommandWithResult
    {
    }
}
