/*
 * Sends each IECIC certificate operation to a remote key store. Arguments are added to the request
 * in parameter order, and results are read back from the response in the order they were returned.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIECIC : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IECIC {
    public ProxyForIECIC(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    public Key LoadCertificate (Key issuer, byte[] gamma, byte[] data)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IECIC),"LoadCertificate");
        req.Set((object)issuer);
        req.Set((object)gamma);
        req.Set((object)data);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    /// <summary>
    /// Only cckey is sent; gamma and k come back as two Key values, read in that order.
    /// </summary>
    public void BeginCertificate (Key cckey, out Key gamma, out Key k)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IECIC),"BeginCertificate");
        req.Set((object)cckey);
        ServiceResponse rsp = this.Transact(req);
        gamma = rsp.Get<Key>();
        k = rsp.Get<Key>();
    }
    /// <summary>
    /// This class keeps no fields of its own, so any Key a later call needs must be passed in again
    /// by the caller.
    /// </summary>
    public byte[] IssueCertificate (byte[] data, Key k, Key cakey)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IECIC),"IssueCertificate");
        req.Set((object)data);
        req.Set((object)k);
        req.Set((object)cakey);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<byte[]>();
    }
    public Key ReceiveCertificate (byte[] data, Key cckey, byte[] s)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IECIC),"ReceiveCertificate");
        req.Set((object)data);
        req.Set((object)cckey);
        req.Set((object)s);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    public byte[] AcceptCertificate (byte[] data, Key key)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IECIC),"AcceptCertificate");
        req.Set((object)data);
        req.Set((object)key);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<byte[]>();
    }
    /// <summary>
    /// Verification happens on the remote side, and only its bool result returns.
    /// </summary>
    public bool VerifySignature (byte[] data, Key key, byte[] signature)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IECIC),"VerifySignature");
        req.Set((object)data);
        req.Set((object)key);
        req.Set((object)signature);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
}
}
