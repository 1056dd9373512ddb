using QUASADEX.Commands.Identity;
using Common; using Common.Logging; using System.Text;
using QUASADEX.Commands.Parser;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Participant
{
    public abstract class ParticipantCommand : QUASADEX.Commands.ICommandBase
    {
        // Things about participants in general are here, even if objects construct them that are not this commonality type.
    }

    /// <summary>
    /// The identifier is translated before being stored, so Argument holds the translated
    /// specifier, not raw text.
    /// </summary>
    [SyntaxSpecification(@"
        identifier-with-suffix . Argument = Translate($) .
    ")]
    public class ParticipantQueryCommand : ParticipantCommand
    {
        public object Argument; // Specifier (as translated)
    }
}
