/*
 * Holds the braced command sequence of a parallel command; its shape matches SequentialCommand.
 */
using QUASADEX.Language.Commands;
using QUASADEX.Attributes; 
using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Commands.Language
{
    [SyntaxSpecification(@"
        '{' CommandSequence . Commands = $ . '}'
    ")]
    public class ParallelCommand: LanguageCommand, ICommandWithResult
    {
        public CommandSequence Commands;
    }
}
