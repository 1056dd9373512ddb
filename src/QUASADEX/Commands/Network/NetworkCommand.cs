/*
 * Empty abstract base tying the network commands to ICommandBase.
 */
using Common;

namespace QUASADEX.Commands.Network
{
    public abstract class NetworkCommand : ICommandBase
    {
    }
}
