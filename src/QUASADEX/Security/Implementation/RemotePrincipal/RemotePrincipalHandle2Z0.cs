/*
 * Ends the remote principal handle layer chain. It adds no members, only a constructor that hands
 * the execution target to the services layer, so a derived class inherits every layer.
 */
using Common;
using Common.Tokenization;

using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Serialization;

using QUASADEX.Security.Abstract;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Security.Principals;

namespace QUASADEX.Security.Implementation.RemotePrincipal
{
    internal abstract class RemotePrincipalHandle2Z0 : RemotePrincipalHandle203Services
    {
        protected RemotePrincipalHandle2Z0(IExecutionTarget et) : base(et)
        {
            // nothing
        }
    }
}
