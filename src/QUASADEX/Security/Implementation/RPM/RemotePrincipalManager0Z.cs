/*
 * Closes the remote principal manager's layer chain, adding only a constructor that passes the
 * handle down to the hosted-identity layer.
 */
using Common;

using Security;

using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Serialization;
using QUASADEX.Extensions;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;

namespace QUASADEX.Security.Implementation.RPM
{
    internal abstract class RemotePrincipalManager0Z : RemotePrincipalManager03HostedIdentities
    {
        protected RemotePrincipalManager0Z(IHandle other) : base(other)
        {
        }
    }
}
