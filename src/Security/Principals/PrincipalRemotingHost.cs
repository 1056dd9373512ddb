/*
 * Serves a local principal to remote callers. Open returns the principal's certificate bytes along
 * with a handle, and Transact passes each ServiceRequest to a stub for the request's interface.
 * GetService answers with this host where it can and otherwise defers to the principal.
 */
using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Principals;
using Security.Serialization;
using System;

namespace Security.Principals {
public class PrincipalRemotingHost : IRemotePrincipalTerminal, IRemotePrincipalHost, IServiceProvider {

    private ISecurityPrincipal _sp;
    public PrincipalRemotingHost (ISecurityPrincipal principal) {
        System.Diagnostics.Debug.Assert(principal != null);
        System.Diagnostics.Debug.Assert((object)principal is IServiceProvider);
        this._sp = principal;
    }

    public object Transact (object oreq) {
        if (oreq is ServiceRequest req) {
            var skelpoint = KeyStoreServiceSerializerFactory.CreateStub(this,req.InterfaceType);
            var rsp = skelpoint.Transact(req);
            return rsp;
        } else 
            throw new NotImplementedException(); 
    }

    public string Open(string requestedname, out byte[] certdata) {
        certdata = this._sp.Certificate.GetBytes();
        // The handle returned is the requested name, unchanged.
        return requestedname;
    }

    public object GetService (Type stype) {
        // Asking for IRemotePrincipalHost, IRemotePrincipalTerminal, IServiceProvider or object
        // returns this host. Any other type goes to the principal, which must be an
        // IServiceProvider or this cast throws.
        if (stype.IsAssignableFrom(this.GetType()))
            return this;
        else 
            return ((IServiceProvider)this._sp).GetService(stype);
    }
}
}
