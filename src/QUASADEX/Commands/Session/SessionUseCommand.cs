/*
 * Chooses the target a session uses. The source is a translated identifier, the literal PARENT
 * turned into a string, or a command's target result, and exactly one form is parsed into Target.
 */
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Session
{
    [SerializationSyntax(SyntaxIdentifier.SessionUseCommandTag)]
    [SyntaxSpecification(@"
        (
            identifier-with-suffix . Target = Translate($) . 
        |
            PARENT . Target = MakeString($) . 
        |
            FROM ICommandWithTargetResult . Target = $ .
        )
    ")]
    public class SessionUseCommand : SessionCommand
    {
        [SerializationSyntax(1)]
        public object Target;
    }
}
