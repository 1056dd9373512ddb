/*
 * A server-side certificate request handle that exposes either a protocol terminal or an authority
 * connector. Which one it exposes depends on whether the authority is local or remote, and each is
 * built lazily on first access. Activation and running the protocol both throw
 * NotSupportedException, and NewPrincipal yields null.
 */
using System;
using Security;

using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Handles;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Security;

namespace QUASADEX.Security
{
    internal class CertificateServerRequestHandle : Handle, ICertificateRequestHandle
    {
        readonly IAuthorityHandle _authority;

        readonly Lazy<global::Security.Interfaces.ISecurityProtocolTerminal> _terminal;
        readonly Lazy<IAuthorityConnector> _connector;

        public global::Security.Interfaces.ISecurityProtocolTerminal Protocol 
        {
            get
            {
                var r = _terminal.Value;

                return r;
            }
        }

        public IAuthorityConnector Connector
        {
            get
            {
                var r = _connector.Value;

                return r;
            }
        }

        public IPrincipalHandle NewPrincipal
        {
            get
            {
                return default(IPrincipalHandle);
            }
        }

        public CertificateServerRequestHandle(IExecutionTarget et, IAuthorityHandle authority, ISecurityPrincipal caller)
            : base(et)
        {
            // A null authority is rejected before the type switch below.
            _authority = authority ?? throw new ArgumentNullException();

            // These defaults make an accessor return null when the authority does not supply that
            // object. A local authority gives only a terminal, a remote one only a connector, and
            // any other authority type gives neither.
            _terminal = new Lazy<global::Security.Interfaces.ISecurityProtocolTerminal>(() => default(global::Security.Interfaces.ISecurityProtocolTerminal));
            _connector = new Lazy<IAuthorityConnector>(() => default(IAuthorityConnector));

            switch(authority)
            {
                case ILocalAuthorityHandle localauthority:
                    {
                        // The session for the caller is created on the first read of Protocol and
                        // reused after that. Lazy's default mode is thread-safe, so concurrent
                        // first reads still create one session.
                        _terminal = new Lazy<global::Security.Interfaces.ISecurityProtocolTerminal>(() => localauthority.CreateSession(caller, null));

                        break;
                    }
                case IRemoteAuthorityHandle remoteauthority:
                    {
                        _connector = new Lazy<IAuthorityConnector>(() => remoteauthority.CreateConnector(caller));

                        break;
                    }
            }
        }

        public override StereoType GetKind()
        {
            return new CertificateRequestStereoType();
        }

        public void SetActivationCode(string code)
        {
            throw new NotSupportedException("E2176-19: [" + nameof(CertificateServerRequestHandle) + "] does not support activation.");
        }

        public void RunProtocol(object argument)
        {
            throw new NotSupportedException("E2176-20: [" + nameof(CertificateServerRequestHandle) + "] does not support protocol.");
        }
    }
}
