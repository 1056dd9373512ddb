/*
 * Forwards DSA sign and verify calls to a remote key store, sending arguments in parameter order
 * and reading results from the response.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIDSASigner : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IDSASigner {
    public ProxyForIDSASigner(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    public void DSASign (byte[] m, Key key, out byte[] rout, out byte[] sout)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IDSASigner),"DSASign");
        req.Set((object)m);
        req.Set((object)key);
        ServiceResponse rsp = this.Transact(req);
        // The two out values are read in order, r first and then s, so the response must hold them
        // that way.
        rout = rsp.Get<byte[]>();
        sout = rsp.Get<byte[]>();
    }
    public bool DSAVerify (byte[] m, Key key, byte[] rin, byte[] sin)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IDSASigner),"DSAVerify");
        req.Set((object)m);
        req.Set((object)key);
        req.Set((object)rin);
        // Both signature parts are sent as given, and only the remote side's bool verdict comes
        // back.
        req.Set((object)sin);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
}

}
