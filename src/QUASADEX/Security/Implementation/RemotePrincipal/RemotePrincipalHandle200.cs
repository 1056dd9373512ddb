/*
 * Base layer of a remote principal handle. It declares the connector, device principal, hosted
 * principal, requested name and terminal that later layers supply, and derives the certificate
 * from the hosted principal. It also extends the tracing switches with remote-principal trace
 * flags and adds a trace helper that exists only in debug builds.
 */
using System;
using System.Diagnostics;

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
    internal abstract class RemotePrincipalHandle200 : PrincipalHandle, IRemotePrincipalHandle
    {
        public abstract IExecutionTarget Connector { get; }                         // tcp connect or demand stream
        public abstract ISecurityPrincipal DevicePrincipal { get; }                 // local identity

        public abstract ISecurityPrincipal HostedPrincipal { get; }
        /// <summary>
        /// Null until a hosted principal exists; sealed so every layer reports the hosted
        /// principal's certificate.
        /// </summary>
        public sealed override ICertificate Certificate => HostedPrincipal?.Certificate;
        protected Boolean IsHosted => HostedPrincipal != null;

        public abstract String RequestedName { get; }
        protected abstract IRemotePrincipalTerminal Terminal { get; }

        public abstract IRemotePrincipalHandle Initialize();

        protected RemotePrincipalHandle200(IExecutionTarget et) : base(et)
        {
            // nothing
        }

        protected virtual Boolean ShowIO => ClassTrace.IsTraceEnabled(typeof(RemotePrincipalIOTraceFlag));
        /// <summary>
        /// Each switch is on when either the base switch or the matching remote-principal trace
        /// flag is enabled.
        /// </summary>
        protected override Boolean ShowVerbose => base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(RemotePrincipalVerboseTraceFlag));
        protected override Boolean ShowState => base.ShowState || ClassTrace.IsTraceEnabled(typeof(RemotePrincipalStateTraceFlag));
        protected override Boolean ShowEvents => base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(RemotePrincipalEventsTraceFlag));

        /// <summary>
        /// Calls to this method are removed from builds without DEBUG defined, so the message
        /// expression is not evaluated there.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(String message)
        {
            if (ShowVerbose)
                Log.Debug("[{0,-30}] {1}", this, message);
        }

        // --

        String IHandleWithDisplayName.GetDisplayName(IExecutionContext ec) => base.GetDisplayName(ec);
    }
}
