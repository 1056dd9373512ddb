/*
 * Requests one session handle by numeric ID. The parameterless constructor leaves ID at zero.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public class SessionHandleGetCommand
    {
        public long ID;

        public SessionHandleGetCommand()
        {
        }

        public SessionHandleGetCommand(long id)
        {
            this.ID = id;
        }
    }
}
