using QUASADEX.Commands.Platform.Parameters;
using QUASADEX.Commands.Platform.Specifiers;
using Common;
using System.Collections.Generic;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Platform.Services
{
    /// <summary>
    /// Either a service name or PACKAGE is required, and not both. The other clauses are optional
    /// and may repeat; apart from DEPEND ON, a repeat overwrites the earlier value.
    /// </summary>
    [SyntaxSpecification(@"

        DependOnName = LabelSyntax . AddDependOnName($) . ;

        (
            LabelSyntax . ServiceName = $ .
        |
            PACKAGE PackageReference . Package = $ .
        )
        {
            ON NamespacePathSpecifier . ImagePath = $ .
        |
            LABEL LabelSyntax . DisplayName = $ .
        |
            ARGUMENTS ExpressionSyntax . ServiceProgramArguments = $ .
        |
            USER LabelSyntax . AccountName = $ .
        |
            PASSWORD general-string . Password = MakeString($) .
        |
            DEPEND ON DependOnName { ',' DependOnName }
        }
    ")]
    public class ServiceInstallCommand : PlatformCommand, ICommandWithResult
    {
        #region - - - Matched by Syntax - - - 

        public object ServiceName; // string or labelSyntax

        public object DisplayName;

        public object ImagePath; // namespace path or string

        public object ServiceProgramArguments; // Additions for QUASADEX services

        /// <summary>
        /// No grammar clause assigns this field, so it is set only from code.
        /// </summary>
        public object BinarySource; // Namespace path. External action.

        public object AccountName;             // an account name or null for local system

        public object Password;                         // For specific account name

        public object Package;                  // This could explicitly tell us to use a stereotype-based flavor
                                                // rather than the preexisting one.

        private void AddDependOnName(object name) => ServiceDependencies.Add(name);

        public List<object> ServiceDependencies = new List<object>();

        #endregion
    }

    /// <summary>
    /// A priority of -1 puts this below default-priority entries when a selection is made.
    /// </summary>
    [CommandSelectionPriority(-1)]
    [HtmlConverter("ServiceInstallToHtmlConverter")]
    public class ServiceInstallResult
    {
        public string ServiceName;               // For the control panel display on the client (as namespace object name)
        public ObjectState State;
        public string ImagePath;
    }
}
