/*
 * Holds the braced command sequence of a sequential command; its shape matches ParallelCommand.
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
    public class SequentialCommand: LanguageCommand, ICommandWithResult
    {
        public CommandSequence Commands;
    }
}
