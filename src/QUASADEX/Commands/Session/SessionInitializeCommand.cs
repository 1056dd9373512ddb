/*
 * Carries a parent and a client identity for session initialization.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.StereoTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public class SessionInitializeCommand
    {
        public object Parent;

        public object ClientIdentity;
    }
}
