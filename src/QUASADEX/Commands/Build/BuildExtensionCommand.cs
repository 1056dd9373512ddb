using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Represents a build tool which provides a package containing command extensions.
    /// </summary>
    /// <remarks>
    /// This command must reference a namespace or package to cause the build tool to generate suitable C# sources and
    /// compile it and load it as needed.
    /// </remarks>
    [SyntaxSpecification(@"
        Element = 
        (
            NamespacePathSpecifier . AddSource($) . 
        |
            PACKAGE PackageReference . AddSource($) .
        |
            FROM ICommandWithNamespaceResult . AddSource($) .
        );

        Element { ',' Element }
    ")]
    public class BuildExtensionCommand : BuildCommand
    {
        /// <summary>
        /// Hook to record one or more sources.
        /// </summary>
        /// <param name="source">Specifies the effective source.  Must be a namespace-with-labels and/or package, or a 
        /// command that yeilds namespaces-with-labels and/or packages</param>
        void AddSource(object source) => Sources.Add(source);

        /// <summary>
        /// Gets the specified sources of extensions to incorporate.
        /// </summary>
        public List<object> Sources = new List<object>();
    }

}
