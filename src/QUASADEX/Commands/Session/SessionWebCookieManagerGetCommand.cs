/*
 * Session command with one untyped Argument for getting the web cookie manager.
 */
using DORLERIA;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public class SessionWebCookieManagerGetCommand : SessionCommand
    {
        public object Argument;
    }
}
