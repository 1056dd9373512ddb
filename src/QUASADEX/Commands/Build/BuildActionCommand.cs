using Common;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Provides facilities to launch a program as defined by a build tool.
    /// </summary>
    [SyntaxSpecification(@"
        {
            ON NamespacePathSpecifier . Namespace = $ .
        |
            WITH BuildToolSpecifier . ToolSpecifier = $ .
        |
            PARAMETERS ProgramParameterExpression . Parameters = $ .
        }
    ")]
    public class BuildActionCommand : 
        BuildCommand, 
        Interfaces.ICommandWithNamespaceResult
    {
        /// <summary>
        /// Specifies the build tool to use to invoke the program
        /// </summary>
        public BuildToolSpecifier ToolSpecifier;

        /// <summary>
        /// Specifies the command or namespace-with-labels-or-addresses to operate upon.
        /// </summary>
        public object Namespace;

        /// <summary>
        /// Specifies named or positional parameters passed to the program
        /// </summary>
        public ProgramParameterExpression Parameters;
    }
}
