/*
 * Base for replication tasks that take repository and security from one required replicator
 * context. It can also build an AES protection from a collection protection key looked up by
 * identifier.
 */
using DORLERIA.Diagnostics;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Replication.Data;
using DORLERIA.Streams ; 
using DORLERIA.Streams.IO;
using Common;
using Security.Context;
using System;
using Trace = System.Diagnostics.Trace;


namespace DORLERIA.Replication.Abstract
{
    /// <summary>anchored replication tasks</summary>
    public abstract class ReplicationTask<R> : DORLERIA.Streams.Abstract.RepositoryTask<R> where R : new()
    {
        // REPOSITORY-URI context:
        protected IReplicatorContext RC { get; }
        protected IRepositoryLocator Repository => this.RC.Repository;
        protected ISecurityContext Security => this.RC.Security;
        protected ReplicationTask(IReplicatorContext context)
        {
            if (null == context)
                throw new ArgumentNullException(nameof(context));
            this.RC = context;
        }
        /// <summary>
        /// Tracing also turns on when the replication-task trace flag is enabled for the class.
        /// </summary>
        protected override bool Verbose => base.Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIAReplicationTaskTraceFlag));

        /// <summary>
        /// Throws ProtectionKeyUnavailableException when the context has no key for keyid;
        /// otherwise it overwrites keyid with the identifier stored on the found key, so the caller
        /// learns which key was used.
        /// </summary>
        protected global::Security.Interfaces.ISecurityProtocolProtection GetProtection(ref string keyid)
        {
            var cpk = RC.LookupCPK(keyid);
            if (null == cpk)
            {
                throw new DORLERIA.Exceptions.ProtectionKeyUnavailableException(
                    $"E4707-14: collection protection key {DigestFormatter.To20String(keyid)} unavailable.");
            }

            var p = new global::Security.Protection.Aes3424Protection ();

            p.SetKey(cpk);

            keyid = cpk.KeyIdentifier ; 

            return p;
        }
    }
}
