/*
 * Remotes key encryption and decryption. EncryptKey sends two keys and receives r and c;
 * DecryptKey sends a key with r and c and receives a Key.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIKeyStoreEncryption : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IKeyStoreEncryption {
    public ProxyForIKeyStoreEncryption(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    public void EncryptKey (Key x, Key a, out byte[] r, out byte[] c)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreEncryption),"EncryptKey");
        req.Set((object)x);
        req.Set((object)a);
        ServiceResponse rsp = this.Transact(req);
        // r is read before c, matching the order of the values in the response.
        r = rsp.Get<byte[]> ();
        c = rsp.Get<byte[]> ();
    }
    public Key DecryptKey (Key a, byte[] r, byte[] c)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreEncryption),"DecryptKey");
        req.Set((object)a);
        req.Set((object)r);
        req.Set((object)c);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
}

}
