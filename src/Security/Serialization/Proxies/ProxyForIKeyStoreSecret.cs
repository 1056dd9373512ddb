/*
 * Remotes key agreement on a key store. Ephemeral and static key creation, shared secret
 * calculation and session key derivation all run on the remote side, with arguments sent in
 * parameter order.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIKeyStoreSecret : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IKeyStoreSecret {
    public ProxyForIKeyStoreSecret(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    public Key CreateEphemeral ()
    {
        // No arguments are set; the request names only the interface and the method.
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreSecret),"CreateEphemeral");
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    public Key CreateStatic (string label)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreSecret),"CreateStatic");
        req.Set((object)label);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    public Key CalculateSecret (Key self, Key peer)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreSecret),"CalculateSecret");
        // The order is self then peer, and the values are matched by position.
        req.Set((object)self);
        req.Set((object)peer);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    public byte[] DeriveSessionKey (Key seph, byte[] tweak)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IKeyStoreSecret),"DeriveSessionKey");
        req.Set((object)seph);
        req.Set((object)tweak);
        ServiceResponse rsp = this.Transact(req);
        // The derived session key comes back as raw bytes, not as a Key.
        return rsp.Get<byte[]> ();
    }
}

}
