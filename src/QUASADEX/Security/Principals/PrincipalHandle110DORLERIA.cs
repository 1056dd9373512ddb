/*
 * Marks the principal handle chain as an IChangeSetAuthor and passes the execution target
 * unchanged up the constructor chain, adding no members of its own.
 */
using DORLERIA.Interfaces;
using Common.Logging;
using QUASADEX.Interfaces;
using Common;
using System.Security.AccessControl;
using System.Security.Principal;

namespace QUASADEX.Security.Principals
{
    public abstract class PrincipalHandle110DORLERIA : PrincipalHandle0Z0, IChangeSetAuthor
    {
        public PrincipalHandle110DORLERIA(IExecutionTarget target) : base(target)
        {
            return;
        }
    }
}
