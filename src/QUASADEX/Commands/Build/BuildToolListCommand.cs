using Common;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Inquires about the list of currently available build tools
    /// </summary>
    [SyntaxSpecification]
    public class BuildToolListCommand : BuildCommand, ICommandWithResult
    {
    }
}
