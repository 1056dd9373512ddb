using Common;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Represents a build command.
    /// </summary>
    /// <remarks>
    /// Most build commands are implemented by build tools, of which there can be multiple of any given kind.  This
    /// class serves as a marker to identify commands which are considered "build commands".
    /// </remarks>
    public abstract class BuildCommand : ICommandBase
    {
    }
}
