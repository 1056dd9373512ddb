using Common;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Controls the installation state of a build tool.
    /// </summary>
    [SyntaxSpecification(@"
        BuildToolSpecifier . Specifier = $ .
    ")]
    public class BuildToolControlCommand : BuildCommand
    {
        /// <summary>
        /// The specifier alone selects the build tool, because the grammar takes a single
        /// BuildToolSpecifier and nothing else.
        /// </summary>
        public BuildToolSpecifier Specifier;
    }
}
