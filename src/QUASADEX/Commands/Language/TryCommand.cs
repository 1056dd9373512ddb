/*
 * Holds a protected command or block together with catch handlers, which AddCatcher appends in
 * source order.
 */
using QUASADEX.Interfaces;    
using QUASADEX.Language.Commands;
using QUASADEX.Attributes; 

using Common;
using System.Linq;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification(@"
        (
            '{'
                CommandSequence . Command = $ .
            '}'
        |
            ICommandBase . Command = $ .
        )
        {
            CATCH 
            (
                '{'
                    CommandSequence . AddCatcher($) .
                '}'
            |
                ICommandBase . AddCatcher($) .
            )
        }
    ")]
    public class TryCommand : LanguageCommand, ICommandWithResult
    {
        private void
        AddCatcher(object command)
        {
            // Rebuilds the array on each CATCH by copying the existing handlers and appending the
            // new one; two CATCH clauses give a two-element array. Catchers stays null when no
            // CATCH appears.
            this.Catchers = (this.Catchers ?? new object[0]).Concat(new[] { command }).ToArray();
        }

        public object Command;
        public object[] Catchers;
    }
}
