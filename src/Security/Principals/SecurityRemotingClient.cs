/*
 * Client side of the remoting exchange. It serializes a ServiceRequest, optionally protects it,
 * sends it through the remote terminal and turns the reply back into a ServiceResponse. It mirrors
 * PrincipalRemotingProxy, which unprotects requests and protects responses.
 */
using Security.Interfaces;
using Security.Serialization;

namespace Security.Principals {
public class SecurityRemotingClient : IRemotePrincipalTerminal {

        private readonly IRemotePrincipalTerminal _remote;
        private readonly ISecurityStreamProtection _protection;

        public SecurityRemotingClient (IRemotePrincipalTerminal remote, ISecurityStreamProtection protection) {
            // A null remote is rejected at once; a null protection means plaintext in both
            // directions.
            this._remote = remote ?? throw new System.ArgumentNullException();
            this._protection = protection;
        }

        public virtual object Transact (object oreq) {
            System.IO.Stream trysdata, gotcrdata;
            System.IO.Stream preplain, postplain;
            ServiceResponse rsp;
            if (oreq is ServiceRequest req) {
                preplain = new System.IO.MemoryStream();
                new ServiceMessageSerializer().Serialize(req,preplain);
                // Rewound because serializing leaves the position at the end, where Protect or the
                // remote would otherwise start reading.
                preplain.Position = 0;
                trysdata = this._protection is not null ? this._protection.Protect(preplain) : preplain;
                // The reply is normalized to a MemoryStream. A MemoryStream is used as is, at its
                // current position; any other Stream is copied and rewound; a byte[] is wrapped;
                // anything else throws ArgumentException.
                var gotdata = this._remote.Transact(trysdata);
                // Yes, this is messy because we need to deal with WCF, lower-level stream code, RPM, etc:
                if (gotdata is System.IO.MemoryStream ms) gotcrdata = ms;
                else if (gotdata is System.IO.Stream s) { 
                    gotcrdata = new System.IO.MemoryStream(); 
                    s.CopyTo(gotcrdata); 
                    gotcrdata.Position = 0; 

                } else if (gotdata is byte[] bs) {
                    gotcrdata = new System.IO.MemoryStream(bs);
                } else throw new System.ArgumentException($"E2173-31: unexpected [{gotdata}] received from RPM.");

                postplain = this._protection is not null ? this._protection.UnProtect(gotcrdata) : gotcrdata;
                rsp = (ServiceResponse)new ServiceMessageSerializer().Deserialize(postplain);
            } else throw new System.ArgumentException($"E2173-30: expected [ServiceRequest].");
            return rsp;
        }
}

}
