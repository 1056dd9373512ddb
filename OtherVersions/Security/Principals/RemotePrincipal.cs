/*
 * Client-side principal whose identity lives behind a remote terminal and is opened lazily. The
 * first member that needs the connection moves the state from Initial to Opening, and that
 * transition runs Open synchronously. Open asks the remote host for the requested name, keeps the
 * returned handle and validates the returned certificate before moving to Opened. A failed open
 * falls back to Initial so the next access retries. The handle is then passed into key store
 * proxies created by GetService, while certificate loading is delegated to the parent device
 * principal.
 */
using System;
using Common;
using Security.Exceptions;
using Security.Interfaces.Certificates;
using Security.Interfaces;
using Security.Interfaces.Principals;
using Security.P4661;
using Security.Principals;
using Security.Serialization;
using Security.ECAP;

namespace Security.Principals
{
    public class RemotePrincipal : ISecurityPrincipal, ISecurityProtocolClientFactory, IPrincipalCertificates
    {
        /// <summary>
        /// The state classes carry no data; only their runtime type is tested, and ToString gives
        /// the class name for trace output such as "state Initial -&gt; Opening".
        /// </summary>
        private abstract class State
        {
            public override string ToString() => GetType().Name;
        }

        private class Initial : State
        {
        }

        private class Opening : State
        {
        }

        private class Opened : State
        {
        }

        private ISecurityPrincipal _parent;
        private IRemotePrincipalTerminal _terminal;
        private ICertificate _certificate;

        private State _state;
        /// <summary>
        /// Handle returned by the remote host on open; it stays null until Open succeeds and is
        /// then passed to every key store proxy.
        /// </summary>
        private string _handle;

        private string _namerequested;
        public string KeyID
        {
            get
            {
                ValidateConnection();
                return _certificate.KeyID;
            }
        }

        public string Name
        {
            get
            {
                ValidateConnection();
                return _certificate.QualifiedName;
            }
        }

        public bool IsTrustedName => throw new NotImplementedException();

        public bool HasPrivateKey => throw new NotImplementedException();

        /// <summary>
        /// Unlike KeyID and Name, this getter does not trigger an open, so it returns null until
        /// another member has opened the connection.
        /// </summary>
        public ICertificate Certificate
        {
            get
            {
                return _certificate;
            }
        }

        /// <summary>
        /// Nothing remote happens here; the connection is made on first use. A null namerequested
        /// is passed on unchanged to the host's Open.
        /// </summary>
        public RemotePrincipal(ISecurityPrincipal deviceprincipal, IRemotePrincipalTerminal terminal, string namerequested = null)
        {
            _parent = deviceprincipal;
            _terminal = terminal;
            _namerequested = namerequested;
            _state = new Initial();
            _handle = null;
        }

        private void Trace(string format, params object[] args)
        {
            Log.Debug($"[RemotePrincipal] {format}", args);
        }

        public object GetProperty(string name)
        {
            throw new NotImplementedException();
        }

        public object GetService(Type stype)
        {
            // Key store services are served by proxies that route calls through the terminal
            // together with this principal's handle, so the connection is opened first.
            if (typeof(Security.Interfaces.KeyStores.IKeyStoreService).IsAssignableFrom(stype))
            {
                ValidateConnection();
                return Serialization.KeyStoreServiceSerializerFactory.CreateProxy(_terminal, _handle, stype);
            }
            else if (stype == typeof(ICertificateKey))
            {
                ValidateConnection();
                return _certificate.GetService(stype);
            }
            else if (stype.IsAssignableFrom(GetType()))
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        public ISecurityPrincipal LoadCertificate(byte[] encoded, object context)
        {
            // Loading goes to the parent device principal, so the returned principal is the
            // parent's kind, not a RemotePrincipal.
            return _parent.LoadCertificate(encoded, context);
        }

        public ISecurityPrincipal InstallCertificate(byte[] cert, Key alpha, byte[] s)
        {
            throw new NotImplementedException();
        }

        public ICertificate ValidateCertificate(ICertificate c)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the Initial state opens; a failed open returns the state to Initial, so a later
        /// call tries again.
        /// </summary>
        private void ValidateConnection()
        {
            if (_state is Initial)
                SetState(new Opening());
        }

        private void Open()
        {
            try
            {
                // The host proxy is created with a null handle, because no handle exists before
                // this call returns one.
                IRemotePrincipalHost akmh = (IRemotePrincipalHost)Serialization.KeyStoreServiceSerializerFactory.CreateProxy(_terminal, null, typeof(Security.Interfaces.Principals.IRemotePrincipalHost));
                _handle = akmh.Open(_namerequested, out byte[] cbuf);
            
                ICertificate c = CertificateFactory.LoadCertificate(cbuf, null);
                // The certificate is validated against this principal and only then stored, so a
                // certificate that fails validation never becomes visible through Certificate.
                c.Validate(this);

                _certificate = c;
            
                SetState(new Opened());
            }
            catch (Exception e)
            {
                // Every failure, including load and validation errors, is wrapped in
                // RemotePrincipalException; SetState then resets the state to Initial and rethrows
                // it.
                throw new RemotePrincipalException("failed to open remote principal.", e);
            }
        }

        private void SetState(State snew)
        {
            Trace("state {0} -> {1}", _state, snew);
            _state = snew;

            // Entering Opening runs Open right away; Open itself switches to Opened, so a
            // successful SetState(new Opening()) returns with the state already Opened.
            if (_state is Opening)
            {
                try
                {
                    Open();
                }
                catch
                {
                    _state = new Initial();
                    throw;
                }
            }
        }

        public ISecurityProtocolTerminal CreateClient()
        {
            return new ECAProtocolFactory().CreateClient(this, 0);
        }
    }
}
