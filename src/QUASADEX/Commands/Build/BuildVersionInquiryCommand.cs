using Common;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Represents a query on the current version of an extension
    /// </summary>
    [SyntaxSpecification(@"
        NamespacePathSpecifier . Argument = $ .
    ")]
    public class BuildVersionInquiryCommand : BuildCommand, ICommandWithResult
    {
        /// <summary>
        /// Specifies the query argument
        /// </summary>
        public object Argument;
    }
}
