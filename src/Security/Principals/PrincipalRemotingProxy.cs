/*
 * Takes a request as bytes or a stream, removes the optional stream protection, deserializes it
 * and hands it to the wrapped terminal. It then serializes the returned ServiceResponse and
 * protects it the same way. With no protection object, both directions pass plaintext.
 */
using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Serialization;
using System;
using System.IO;

namespace Security.Principals {
public class PrincipalRemotingProxy : IRemotePrincipalTerminal {

    private readonly IRemotePrincipalTerminal _host;
    private readonly ISecurityStreamProtection _protection;

    public PrincipalRemotingProxy (IRemotePrincipalTerminal host, ISecurityStreamProtection protection) {
        this._host = host;
        this._protection = protection;
    }

    public object Transact(object oreq) {
        // check for byte[] here, nice place to do it...
        if (oreq is byte[] b) 
            oreq = new MemoryStream(b);

        if (oreq is Stream sin) {
            Stream plaintext, ciphertext;
            if (this._protection is not null)
                plaintext = this._protection.UnProtect(sin);
            else 
                plaintext = sin;
            var req = new ServiceMessageSerializer().Deserialize(plaintext);
            object result = this._host.Transact(req);
            // The host must answer with a ServiceResponse; any other result makes this cast throw.
            ServiceResponse rsp = (ServiceResponse)result;
            var boutmem = new MemoryStream();
            new ServiceMessageSerializer().Serialize(rsp,boutmem);
            // Rewound so that Protect, or the caller when there is no protection, reads the
            // response from its first byte.
            boutmem.Position = 0;
            if (this._protection is not null)
                ciphertext = this._protection.Protect(boutmem);
            else 
                ciphertext = boutmem;
            return ciphertext;
        } else throw new ArgumentException($"E3085-02: principal remoting server argument [{oreq}] was not accepted.");
    }
}
}
