/*
 * Holds a start index, a maximum count and a timeout, which default to 0, 0 and 0.0.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public class SessionNotifyReadCommand : SessionCommand
    {
        public long StartIndex = 0;

        public int MaxCount;

        public double Timeout = 0.0;
    }
}
