/*
 * Session command that holds an untyped Target, with an argument-free grammar attribute.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.StereoTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    [SyntaxSpecification]
    public class SessionTargetLocatorCreateCommand : SessionCommand
    {
        public object Target;
    }
}
