using QUASADEX.Attributes;
using System.Collections.Generic;
using QUASADEX.Commands;
using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Command to inspect the status of a given authority path
    /// </summary>
    [SyntaxSpecification(@"
        (
            identifier-with-suffix . Subject = Translate($) .
        |
            general-string . Subject = MakeString($) .
        )
        {
            general-string . AddArgument(MakeString($)) .
        }
    ")]
    [PermissionRequirement(typeof(MinimalAccess))]
    [SerializationSyntax(SyntaxIdentifier.AuthorityStatusCommand)]
    public class AuthorityStatusCommand : AuthorityCommand, ICommandBase
    {
        /// <summary>
        /// Path to inspect
        /// </summary>
        [SerializationSyntax(1)]
        public object Subject;

        /// <summary>
        /// Additional arguments specific to each substatus command
        /// </summary>
        [SerializationSyntax(2)]
        public List<object> Arguments = new List<object>();

        /// <summary>
        /// Adds an argument to the argument list
        /// </summary>
        /// <param name="argument">Argument to add</param>
        private void AddArgument(object argument)
        {
            // Arguments are stored as strings in the order given; an empty list means the command
            // takes no extra arguments.
            Arguments.Add(argument);
        }
    }
}
