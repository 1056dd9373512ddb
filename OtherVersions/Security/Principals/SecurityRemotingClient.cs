/*
 * Client side of the remote principal channel: it serializes a ServiceRequest, protects it when a
 * protection is set and sends it through another terminal. The reply, which may come back as a
 * MemoryStream, another stream or a byte array, is normalized into a memory stream, unprotected
 * and deserialized as a ServiceResponse. It is the counterpart of PrincipalRemotingProxy, which
 * undoes these steps in the same order on the other side.
 */
using System;
using System.IO;
using Security.Serialization;
using Security.Interfaces;

namespace Security.Principals
{
    public class SecurityRemotingClient : IRemotePrincipalTerminal
    {
        private readonly IRemotePrincipalTerminal _remote;
        private readonly ISecurityStreamProtection _protection;

        public SecurityRemotingClient(IRemotePrincipalTerminal remote, ISecurityStreamProtection protection)
        {
            // The remote terminal is required, while the protection may be null for an unprotected
            // exchange.
            _remote = remote ?? throw new ArgumentNullException();
            _protection = protection;
        }

        /// <summary>
        /// Virtual so that a subclass can change how a request is exchanged.
        /// </summary>
        public virtual object Transact(object oreq)
        {
            Stream encryptedRequest, encryptedResponseStream, decryptedResponseStream;
            ServiceResponse response;

            if (oreq is ServiceRequest req)
            {
                MemoryStream clearRequest = new MemoryStream();
                new ServiceMessageSerializer().Serialize(req, clearRequest);
                // Rewinding after serialization lets Protect, or the remote side when there is no
                // protection, read the request from the start.
                clearRequest.Position = 0;
                
                if (_protection != null)
                {
                    encryptedRequest = _protection.Protect(clearRequest);
                }
                else
                {
                    encryptedRequest = clearRequest;
                }

                object oencryptedResponse = _remote.Transact(encryptedRequest);

                if (oencryptedResponse is MemoryStream ms)
                {
                    // A MemoryStream is used as is, so it is read from its current position; the
                    // proxy returns its streams already positioned for reading.
                    encryptedResponseStream = ms;
                }
                else if (oencryptedResponse is Stream iss)
                {
                    // Other streams are copied into memory from their current position and
                    // rewound, so unprotection always works on a seekable buffer.
                    encryptedResponseStream = new MemoryStream();
                    iss.CopyTo(encryptedResponseStream);
                    encryptedResponseStream.Position = 0;
                }
                else if (oencryptedResponse is byte[] barr)
                {
                    encryptedResponseStream = new MemoryStream(barr);
                }
                else
                {
                    throw new ArgumentException($"E2173-31: unexpected [{oencryptedResponse}] received from RPM.");
                }

                if (_protection != null)
                {
                    decryptedResponseStream = _protection.UnProtect(encryptedResponseStream);
                }
                else
                {
                    decryptedResponseStream = encryptedResponseStream;
                }

                // A message that deserializes to something other than ServiceResponse fails this
                // cast with an InvalidCastException.
                response = (ServiceResponse) new ServiceMessageSerializer().Deserialize(decryptedResponseStream);
            }
            else
            {
                throw new ArgumentException("E2173-30: expected [ServiceRequest].");
            }

            return response;
        }
    }
}
