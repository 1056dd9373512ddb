using Common;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Abstract base class for build elements as part of build transforms.
    /// </summary>
    public abstract class BuildElement
    {
    }

    /// <summary>
    /// Represents a shell script to run as part of a build transform.
    /// </summary>
    [SyntaxSpecification(@"
        general-string . Command = $ .
    ")]
    public class BuildShellScriptElement : BuildElement
    {
        /// <summary>
        /// Specifies the scrip or executeable to run.
        /// </summary>
        public string Command;
    }
}
