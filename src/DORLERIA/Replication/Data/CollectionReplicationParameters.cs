using DORLERIA.Diagnostics;
using Security.Context;
using System;
using Common ; 

namespace DORLERIA.Replication.Data
{
    //
    // CONFIGURATION ITEMS RELATING TO DORLERIA REPLICATION:
    //
    public class CollectionReplicationParameters
    {
        /// <summary>
        /// Repository the replication targets. Security is the user in the local repository.
        /// </summary>
        public IRepositoryLocator Repository; // VAVE-URI
        public ISecurityContext Security; // user in local repository context
        public IServiceProvider WSBUS; // service broker to use
        /// <summary>True if using aggregate search.</summary>
        public bool UseAggregation; // v1.0.3488-18 don't do it

    }
}
