/*
 * Holds an install command and the result type it reports. The specifier string is required, and
 * PARAMETERS is optional.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Database
{
    [SyntaxSpecification(@"
        general-string . Specifier = MakeString($) .
        [
            PARAMETERS
            ProgramParameterExpression . Arguments = $ .
        ]
    ")]
    public class DatabaseProductInstallCommand : DatabaseCommand
    {
        public object Specifier;

        public object Arguments;
    }

    /// <summary>
    /// Reports the outcome of an install: a message, the library version and the installation
    /// directory.
    /// </summary>
    [HtmlConverter("DatabaseToHtmlConverter")]
    public class DatabaseProductInstallResult
    {
        public string Message;

        public string LibraryVersion;

        public string InstallationDirectory;
    }
}
