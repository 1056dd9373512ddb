/*
 * Registers a caller-supplied byte array with the repository's subscription service as a
 * "register" action with a fixed content type, acting as the given security context, and returns
 * the service's result.
 */
using System;
using System.Threading.Tasks;

using Common;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using Security.Context;

namespace DORLERIA.Replication
{
    public class GroupCertificateSupplier
    {
        // ------------------------------------------------------------------------
        public static async Task<SubscriptionResult> RegisterGroupCertificate(
            IRepositoryLocator repository, ISecurityContext actor, byte[] egmc)
        {
            repository.GetRepositoryService<ISubscriptionService>(out var subscriber, actor);
            var sparam = new SubscriptionParameters
            {
                Action = "register",
                ContentType = "quasadex/gmc-4537-09",
                Content = egmc,
            };
            SubscriptionResult sresult = await subscriber.RegisterManifest(sparam);
            return sresult;
        }
    }
}
