/*
 * Network check command whose grammar parses one end point descriptor into Argument.
 */
using Common;

namespace QUASADEX.Commands.Network
{
    [SyntaxSpecification(@"
        (
            NetworkEndPointDescriptor . Argument = $ .
        )
    ")]
    public class NetworkCheckCommand : NetworkCommand, ICommandWithResult
    {
        public object Argument;
    }
}
