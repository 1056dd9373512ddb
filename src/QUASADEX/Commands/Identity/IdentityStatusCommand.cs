using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Identity
{
    /// <summary>
    /// Command to inspect the status of identities
    /// </summary>
    [SyntaxSpecification(@"
        { 
            IdentitySpecifier . Subject = $ .
        |
            WITH LabelSyntax . AddModifier($) .
        }
    ")]
    [CommandSelectionPriority(10)]
    public class IdentityStatusCommand : IdentityCommand, ICommandBase
    {
        /// <summary>
        /// Identity to inspect
        /// </summary>
        public object Subject;

        /// <summary>
        /// Modifiers of the status query
        /// </summary>
        public List<object> Modifiers = new List<object>();

        /// <summary>
        /// Adds a modifier to the modifier list
        /// </summary>
        /// <param name="argument">Modifier to add</param>
        private void AddModifier(object argument)
        {
            // Modifiers accumulate across repeated WITH clauses, in the order parsed.
            Modifiers.Add(argument);
        }
    }
}
