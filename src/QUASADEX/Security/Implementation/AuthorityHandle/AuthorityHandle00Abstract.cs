namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using System.Collections.Generic;
    using Common;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Identity;
    using QUASADEX.Commands.Security.Report;
    using QUASADEX.Diagnostics;
    using QUASADEX.Interfaces;
    using QUASADEX.Interfaces.Converter;
    using global::Security;
    using global::Security.ECIC.Elements;
    using global::Security.Interfaces;

    /// <summary>
    /// Base class for authority handles: declares the states, the events passed to the
    /// state machine, the trace switches and the members the layers implement.
    /// </summary>
    internal abstract class AuthorityHandle00Abstract : Handles.Handle, IAuthorityHandle
    {
        /// <summary>
        /// The class given to a subscriber certificate when the request names none.
        /// </summary>
        protected const string DefaultCertificateClassIdentifier = "device";

        protected AuthorityHandle00Abstract(IExecutionTarget et)
          : base(et)
        {
        }

        #region Abstract members

        public abstract object Catalog { get; }
        public abstract ISecurityPrincipal Identity { get; }
        public abstract bool EnableAnonymousSubscribers { get; }
        public abstract bool DisableFreshnessPublication { get; }
        public abstract bool AcceptHostNames { get; }
        public abstract IEnumerable<DomainSpecifier> SupportedDomains { get; }
        protected abstract DomainTrustMap Domains { get; }
        protected abstract INetworkConverter NetworkConverter { get; }
        protected abstract IIdentityConverter IdentityConverter { get; }

        public abstract ISecurityProtocolTerminal CreateSession(ISecurityPrincipal caller = null, AuthoritySessionOptions options = null);
        public abstract IEnumerable<object> QueryCertificates(object searchargument);
        public abstract void AddAuthorityLog(IAuthorityLogHandle argument);
        public abstract void AddSuffix(object argument);
        public abstract string ValidateSubscriberName(ISecurityProtocolTerminal context, string name);
        public abstract object GetService(Type type);

        protected abstract bool IsSupervisorCall(AuthoritySessionOptions options);
        protected abstract CallerEntry GetContextEntry(ISecurityProtocolTerminal context);
        protected abstract bool IsDomainSupported(DomainSpecifier specifier);
        protected abstract bool TryGetDomainTrust(string name, out ITrustCollection trust);
        protected abstract bool IsTrustedKeyStoreManager(CallerEntry entry, HostedIdentitySelector selector);
        protected abstract string ValidateClassIdentifier(string argument);

        protected abstract void ProcessIssueCertificate(IssueCertificateEvent e);
        protected abstract void ProcessPublishCertificate(PublishCertificateEvent e);
        protected abstract void ProcessProtocolComplete(ProtocolCompleteEvent e);
        protected abstract void ProcessPublicEndPoint(PublicEndPointEvent e);
        protected abstract void ProcessReport(ReportEvent e);
        protected abstract void ProcessCertificateQuery(CertificateQueryEvent e);

        #endregion

        /// <summary>
        /// Adds the constraints of the subscriber entry; layers add theirs after these.
        /// </summary>
        protected virtual void PopulateConstraints(ImplicitCertificate entry, IssueCertificateEvent e)
        {
        }

        /// <summary>
        /// The activation code is only sent or validated, never disclosed by this authority.
        /// </summary>
        public string QueryActivationCode(ISecurityProtocolTerminal context)
        {
            throw new NotSupportedException($"authority [{this}] does not disclose activation codes.");
        }

        #region Configuration

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(AuthorityVerboseTraceFlag));

        protected bool ShowState => ClassTrace.IsTraceEnabled(typeof(AuthorityStateTraceFlag));

        protected bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(AuthorityEventsTraceFlag));

        protected bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(AuthorityWarningTraceFlag));

        protected void Status(string message)
        {
            if (Verbose) Log.Debug("[{0,-30}] {1}", this, message);
        }

        protected void Warning(string message)
        {
            if (Verbose || ShowWarnings) Log.Warning("[{0,-30}] {1}", this, message);
        }

        #endregion

        /// <summary>
        /// The caller and options recorded when a protocol session was created.
        /// </summary>
        protected class CallerEntry
        {
            public readonly ISecurityPrincipal Caller;
            public readonly AuthoritySessionOptions Options;
            public string RequestedClass;

            public CallerEntry(ISecurityPrincipal caller, AuthoritySessionOptions options)
            {
                Caller = caller;
                Options = options;
            }
        }

        #region States

        protected abstract class StateBase
        {
            public override string ToString() => GetType().Name;
        }

        protected class Initial : StateBase
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// Events the caller can wait on until the machine has processed them.
        /// </summary>
        protected abstract class AuthorityWaitableEvent : WaitableEvent
        {
        }

        /// <summary>
        /// An event that is answered by a protocol step of the authority.
        /// </summary>
        protected abstract class ProtocolEvent : AuthorityWaitableEvent
        {
            public readonly ISecurityProtocolTerminal Protocol;

            protected ProtocolEvent(ISecurityProtocolTerminal protocol)
            {
                Protocol = protocol;
            }
        }

        protected class IssueCertificateEvent : ProtocolEvent
        {
            public readonly string Name;
            public readonly Key CCKey;
            public byte[] SResult;
            public ICertificate Certificate;

            public IssueCertificateEvent(ISecurityProtocolTerminal protocol, string name, Key cckey)
              : base(protocol)
            {
                Name = name;
                CCKey = cckey;
            }
        }

        protected class PublishCertificateEvent : ProtocolEvent
        {
            public readonly byte[] CertData;

            public PublishCertificateEvent(ISecurityProtocolTerminal protocol, byte[] certdata)
              : base(protocol)
            {
                CertData = certdata;
            }
        }

        /// <summary>
        /// Queued when the work of a protocol event has ended; Error is null on success.
        /// </summary>
        protected class ProtocolCompleteEvent
        {
            public readonly WaitableEvent E;
            public readonly Exception Error;

            public ProtocolCompleteEvent(WaitableEvent e, Exception error)
            {
                E = e;
                Error = error;
            }

            public override string ToString() => GetType().Name;
        }

        protected class PublicEndPointEvent : AuthorityWaitableEvent
        {
            public readonly NetworkEndPointDescriptor EP;

            public PublicEndPointEvent(NetworkEndPointDescriptor ep)
            {
                EP = ep;
            }
        }

        protected class ReportEvent
        {
            public readonly AuthorityReport Report;

            public ReportEvent(AuthorityReport report)
            {
                Report = report;
            }

            public override string ToString() => GetType().Name;
        }

        protected class CertificateQueryEvent : AuthorityWaitableEvent
        {
            public readonly object SearchArgument;
            public IEnumerable<object> Results;

            public CertificateQueryEvent(object searchargument)
            {
                SearchArgument = searchargument;
            }
        }

        #endregion
    }
}
