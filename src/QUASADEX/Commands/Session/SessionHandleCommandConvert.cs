/*
 * Holds one untyped argument for a handle conversion command.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public class SessionHandleCommandConvert
    {
        public object Argument;
    }
}
