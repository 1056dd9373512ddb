/*
 * Extends the principal handle chain by one abstract level that only forwards the execution target
 * to its base constructor.
 */
using QUASADEX.Interfaces;
using QUASADEX.Security;
using Common;
using Common.Logging;
using System.ServiceModel;


namespace QUASADEX.Security.Principals
{
    public abstract class PrincipalHandle1Z0 : PrincipalHandle110DORLERIA
    {
        public PrincipalHandle1Z0(IExecutionTarget target) : base(target)
        {
            return;
        }
    }
}
