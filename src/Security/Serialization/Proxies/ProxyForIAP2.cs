/*
 * Client proxy for IAP2. Each method builds a request naming the interface and method, adds the
 * arguments one at a time in parameter order, sends it through the base class's Transact and reads
 * the result from the response.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIAP2 : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IAP2 {
    public ProxyForIAP2(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    /// <summary>
    /// The declared order here is R1, C, data, R2, which differs from the R1, R2, C order of the
    /// other three methods. The remote side must read the values in the order they are set.
    /// </summary>
    public byte[] CreateChallenge (Key R1, Key C, byte[] data, Key R2)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IAP2),"CreateChallenge");
        req.Set((object)R1);
        req.Set((object)C);
        req.Set((object)data);
        req.Set((object)R2);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<byte[]> ();
    }
    /// <summary>
    /// Returns the boolean the remote side computed; no check is done locally.
    /// </summary>
    public bool VerifyChallenge (Key R1, Key R2, Key C, byte[] data, byte[] s2)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IAP2),"VerifyChallenge");
        req.Set((object)R1);
        req.Set((object)R2);
        req.Set((object)C);
        req.Set((object)data);
        req.Set((object)s2);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
    public byte[] CreateResponse (Key R1, Key R2, Key C, byte[] data, byte[] s2)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IAP2),"CreateResponse");
        req.Set((object)R1);
        req.Set((object)R2);
        req.Set((object)C);
        req.Set((object)data);
        req.Set((object)s2);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<byte[]> ();
    }
    /// <summary>
    /// Sends six values, with S2 and S3 last.
    /// </summary>
    public bool VerifyResponse (Key R1, Key R2, Key C, byte[] data, byte[] S2, byte[] S3)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IAP2),"VerifyResponse");
        req.Set((object)R1);
        req.Set((object)R2);
        req.Set((object)C);
        req.Set((object)data);
        req.Set((object)S2);
        req.Set((object)S3);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
}
}
