/*
 * Queries key information on a remote key store. Each method sends its arguments in order and
 * reads one typed value from the response.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIKeyStoreInfo : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IKeyStoreInfo {
    public ProxyForIKeyStoreInfo(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    public Security.Interfaces.KeyStores.KeyInfo[] GetKeyInfos ()
    {
        // No arguments are set; the request carries only the interface and the method name.
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreInfo),"GetKeyInfos");
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Security.Interfaces.KeyStores.KeyInfo[]> ();
    }
    public Security.Interfaces.KeyStores.KeyInfo GetKeyInfo (Key key)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreInfo),"GetKeyInfo");
        req.Set((object)key);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Security.Interfaces.KeyStores.KeyInfo> ();
    }
    public Key[] GetKeysWithAttribute (Security.Interfaces.KeyStores.KeyAttribute attr)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreInfo),"GetKeysWithAttribute");
        req.Set((object)attr);
        ServiceResponse rsp = this.Transact(req);
        // An array of Key values comes back in a single Get call.
        return rsp.Get<Key[]> ();
    }
}
}
