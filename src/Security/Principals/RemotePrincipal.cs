/*
 * Stands in for a principal behind a remote terminal and connects to it lazily through an Initial,
 * Opening and Opened state machine. The first access to KeyID, Name or a key store or certificate
 * key service calls ValidateConnection, which enters Opening and so runs Open. Open gets a handle
 * and a certificate from a remote IRemotePrincipalHost proxy, and later key store proxies carry
 * that handle. Loading certificates is left to the local device principal.
 */
using System;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Principals;
using Security.Serialization;
using Security.Exceptions;
using Security.Certificates;
using Security.Interfaces;
using Security;
using Security.ECIC;
using Security.ECAP;

namespace Security.Principals {
public class RemotePrincipal : ISecurityPrincipal, IServiceProvider, ISecurityProtocolClientFactory, Security.Interfaces.Principals.IPrincipalCertificates {

    /// <summary>
    /// States are told apart only by their type; ToString supplies the class name for the trace.
    /// </summary>
    abstract class State {
        public override string ToString()
            => this.GetType().Name;
    }

    class Initial : State {
    }

    class Opening : State {
    }
    class Opened : State {
    }

    private ISecurityPrincipal _parent;
    private IRemotePrincipalTerminal _terminal;
    private ICertificate _certificate;
    private State _state;
    private string _handle;
    private string _namerequested;

    public string KeyID { get { this.ValidateConnection(); return this._certificate.KeyID;}} 
    public string Name { get { this.ValidateConnection(); return this._certificate.QualifiedName; }}
    public bool IsTrustedName { get {throw new NotImplementedException();}}
    public bool HasPrivateKey { get {throw new NotImplementedException();}}
    /// <summary>
    /// Does not trigger opening, so this is null until an open has succeeded.
    /// </summary>
    public ICertificate Certificate { get { return this._certificate;}}

    public RemotePrincipal (ISecurityPrincipal deviceprincipal, IRemotePrincipalTerminal terminal, string namerequested = null) 
        => (this._parent, this._terminal, this._namerequested,this._state,this._handle)
            = (deviceprincipal, terminal, namerequested, new Initial(), null);

    void Trace (string format, params object[] args) 
        => Common.Log.Debug("[RemotePrincipal] "+format, args);

    public object GetProperty (string name)
        => throw new NotImplementedException();

    /// <summary>
    /// Key store service types and ICertificateKey force an open first. Types this class implements
    /// return this object, and anything else gives null instead of throwing.
    /// </summary>
    public object GetService (Type stype) {
        if (typeof(IKeyStoreService).IsAssignableFrom(stype)) {
            this.ValidateConnection();
            // The proxy carries the handle that Open stored.
            return KeyStoreServiceSerializerFactory.CreateProxy(this._terminal,this._handle,stype);
        } else if (stype == typeof(Security.Interfaces.Certificates.ICertificateKey)) {
            this.ValidateConnection();
            return ((IServiceProvider)this._certificate).GetService(stype);
        } else if (stype.IsAssignableFrom(this.GetType()))
            return this;
        else 
            return null;
    }

    public ISecurityPrincipal LoadCertificate (byte[] encoded, object context) 
        => this._parent.LoadCertificate(encoded,context);

    public ISecurityPrincipal InstallCertificate(byte[] cert, Key alpha, byte[] s) 
        => throw new NotImplementedException();
    public ICertificate ValidateCertificate(ICertificate c)
        => throw new NotImplementedException();

    /// <summary>
    /// Only the Initial state triggers opening. After a failed Open the state returns to Initial,
    /// so a later call tries again.
    /// </summary>
    void ValidateConnection () {
        if (this._state is Initial) 
            this.SetState(new Opening()); 
    }

    void Open() {
        try {
            // The host proxy is created with a null handle because no handle exists until Open
            // returns one.
            var port = (IRemotePrincipalHost)KeyStoreServiceSerializerFactory.CreateProxy(this._terminal,null,typeof(Security.Interfaces.Principals.IRemotePrincipalHost));
            this._handle = port.Open(this._namerequested, out var remotecert);
            var cert = CertificateFactory.LoadCertificate(remotecert,null);
            // The certificate is checked against this principal before it is stored, so if
            // validation throws, _certificate stays unset and the state never reaches Opened.
            cert.Validate(this);
            this._certificate = cert;
            this.SetState(new Opened());
        } catch (Exception x) {
            // Every failure, including a failed validation, is wrapped in RemotePrincipalException
            // with the original exception kept as the inner one.
            throw new RemotePrincipalException("failed to open remote principal.",x);
        }
    }

    void SetState (State snew) {
        // A first successful open traces Initial -> Opening, then Opening -> Opened from inside
        // Open.
        Trace("state {0} -> {1}",this._state,snew);
        this._state = snew;
        // Only entering Opening does more than trace and assign. The move to Opened happens inside
        // Open while this call is still running.
        if (this._state is Opening) {
            try {
                this.Open();
            } catch {
                this._state = new Initial();
                throw;
            }
        }
    }

    public ISecurityProtocolTerminal CreateClient()
        => new ECAProtocolFactory().CreateClient(this);
}

}
