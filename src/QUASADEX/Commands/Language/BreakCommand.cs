/*
 * Declares a break language command that carries no data of its own.
 */
using QUASADEX.Language.Commands;
using QUASADEX.Attributes; 

namespace QUASADEX.Commands.Language
{
    public class BreakCommand : LanguageCommand
    {
    }
}
