/*
 * Reads and writes key attributes on a remote key store through request and response messages.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIKeyStoreAttributes : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IKeyStoreAttributes {
    public ProxyForIKeyStoreAttributes(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    public byte[] GetKeyAttribute (Key key, Security.Interfaces.KeyStores.KeyAttribute attr)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreAttributes),"GetKeyAttribute");
        req.Set((object)key);
        // The attribute enum value is sent as an object after the key.
        req.Set((object)attr);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<byte[]> ();
    }
    public void SetKeyAttribute (Key key, Security.Interfaces.KeyStores.KeyAttribute attr, byte[] value)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreAttributes),"SetKeyAttribute");
        req.Set((object)key);
        req.Set((object)attr);
        req.Set((object)value);
        // The response is not read; the call is made for its effect on the remote store.
        ServiceResponse rsp = this.Transact(req);
    }
}
}
