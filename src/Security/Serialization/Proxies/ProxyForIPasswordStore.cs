/*
 * Remotes the IPasswordStore operations of a key store: activation, verifier creation, login
 * checks, decryption and computing the verification key. Each method sends its arguments in
 * parameter order through the base class's Transact and reads the results back in order. Methods
 * with two out arrays read r before s, and bool methods return the remote side's verdict.
 */
using Security.KeyStores;
using Security.Serialization;

namespace Security.Serialization.Proxies {
public class ProxyForIPasswordStore : KeyStoreServiceClientProxy, Security.Interfaces.KeyStores.IPasswordStore {
    public ProxyForIPasswordStore(Security.Interfaces.IRemotePrincipalTerminal terminal, string handle) : base(terminal,handle) {
    }

    /// <summary>
    /// Three values are sent (ph1, c and seph), and r then s are read back.
    /// </summary>
    public void BeginPasswordActivation (byte[] ph1, Key c, Key seph, out byte[] r, out byte[] s)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IPasswordStore),"BeginPasswordActivation");
        req.Set((object)ph1);
        req.Set((object)c);
        req.Set((object)seph);
        ServiceResponse rsp = this.Transact(req);
        r = rsp.Get<byte[]> ();
        s = rsp.Get<byte[]> ();
    }
    /// <summary>
    /// Returns a Key; the decryption itself happens on the remote side.
    /// </summary>
    public Key DecryptPasswordActivation (Key c, Key seph, byte[] c1, byte[] c2)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IPasswordStore),"DecryptPasswordActivation");
        req.Set((object)c);
        req.Set((object)seph);
        req.Set((object)c1);
        req.Set((object)c2);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    /// <summary>
    /// The string ac is sent after the keys, and only r comes back.
    /// </summary>
    public void ContinuePasswordActivation (byte[] ph1, Key c, Key seph, string ac, out byte[] r)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IPasswordStore),"ContinuePasswordActivation");
        req.Set((object)ph1);
        req.Set((object)c);
        req.Set((object)seph);
        req.Set((object)ac);
        ServiceResponse rsp = this.Transact(req);
        r = rsp.Get<byte[]> ();
    }
    /// <summary>
    /// Five values are sent, ending with ac and ver, and the result is the remote side's bool.
    /// </summary>
    public bool VerifyPasswordActivation (Key c, Key key, Key seph, string ac, byte[] ver)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IPasswordStore),"VerifyPasswordActivation");
        req.Set((object)c);
        req.Set((object)key);
        req.Set((object)seph);
        req.Set((object)ac);
        req.Set((object)ver);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
    /// <summary>
    /// Same shape as DecryptPasswordActivation without seph: one key, then c1 and c2.
    /// </summary>
    public Key Decrypt (Key key, byte[] c1, byte[] c2)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IPasswordStore),"Decrypt");
        req.Set((object)key);
        req.Set((object)c1);
        req.Set((object)c2);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
    /// <summary>
    /// Same inputs and outputs as BeginPasswordActivation; only the method name sent differs.
    /// </summary>
    public void CreatePasswordVerifier (byte[] ph1, Key c, Key seph, out byte[] r, out byte[] s)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IPasswordStore),"CreatePasswordVerifier");
        req.Set((object)ph1);
        req.Set((object)c);
        req.Set((object)seph);
        ServiceResponse rsp = this.Transact(req);
        r = rsp.Get<byte[]> ();
        s = rsp.Get<byte[]> ();
    }
    /// <summary>
    /// Here r and s are inputs, sent after the two keys.
    /// </summary>
    public bool VerifyPasswordLogin (Key c, Key key, byte[] r, byte[] s)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IPasswordStore),"VerifyPasswordLogin");
        req.Set((object)c);
        req.Set((object)key);
        req.Set((object)r);
        req.Set((object)s);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<bool> ();
    }
    /// <summary>
    /// Argument order is c, ph1.
    /// </summary>
    public Key ComputePasswordVerificationKey (Key c, byte[] ph1)
    {
        ServiceRequest req = this.CreateRequest(typeof(Security.Interfaces.KeyStores.IPasswordStore),"ComputePasswordVerificationKey");
        req.Set((object)c);
        req.Set((object)ph1);
        ServiceResponse rsp = this.Transact(req);
        return rsp.Get<Key>();
    }
}
}
