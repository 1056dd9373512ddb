using QUASADEX.Commands.Namespace.Abstract;
using Common;
using System.Collections.Generic;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Represents a build transform (i.e. a build command) which acts upon and obtains a project, using one or more
    /// build tools.
    /// </summary>
    [SyntaxSpecification(@"
        {
            WITH 
            (
                ICommandWithPackageResult . Transformer = $ .
            |
                BuildToolSpecifier . Transformer = $ .
            )
        |
            PREPARE BuildElement . AddElementBefore($) .
        |
            identifier-with-suffix . AddArgument(Translate($)) .
        |
            general-string . AddArgument(MakeString($)) .
        |
            FROM 
            (
                ICommandWithNamespaceResult . Source = $ .
            |
                NamespaceTransform . Source = $ .
            )
        |
            PARAMETERS ProgramParameterExpression . Parameters = $ .
        |
            ON NamespacePathSpecifier . Source = $ .
        |
            REPORT NamespacePathSpecifier . Report = $ .
        |
            TO NamespacePathSpecifier . Destination = $ .
        }
    ")]
    public class BuildTransform : NamespaceTransform
    {
        /// <summary>
        /// Specifies the command-with-package-result or build tool specifier
        /// </summary>
        /// <remarks>
        /// If a build tool specifier is specified, the default set of tools related to it is chosen. If a package is
        /// specified, the package is first resolved, and then the build system is searched to find an appropriate
        /// extension or build tool provided by the package.
        /// </remarks>
        public object Transformer;

        /// <summary>
        /// Specifies the source, which may be a filesystem archive, repository, or command with namespace result.
        /// </summary>
        public object Source;

        /// <summary>
        /// Specifies a location where a report will be written.
        /// </summary>
        public object Report;

        /// <summary>
        /// Specifies named parameters to pass to the build tool.
        /// </summary>
        public ProgramParameterExpression Parameters;

        /// <summary>
        /// Specifies the destination.
        /// </summary>
        public object Destination;

        /// <summary>
        /// Hook for syntax
        /// </summary>
        /// <param name="argument">Specifies the argument</param>
        void AddArgument(object argument) => Arguments.Add(argument);

        /// <summary>
        /// Identifiers are passed through Translate and strings through MakeString before being
        /// added, so the list can hold mixed element types in source order.
        /// </summary>
        public List<object> Arguments = new List<object>( );

        /// <summary>
        /// Hook for syntax
        /// </summary>
        /// <param name="element"></param>
        void AddElementBefore(BuildElement element) => Before.Add( element );

        /// <summary>
        /// Specifies a list of build elements, typically scripts or tools to run before the transform
        /// </summary>
        public List<BuildElement> Before = new List<BuildElement>();

    }

}
