/*
 * Server-side endpoint for remote principal calls: it takes a request as bytes or a stream,
 * removes the stream protection when one is set, deserializes a ServiceMessage and passes it to
 * the wrapped host terminal. The host's reply is serialized into memory, protected the same way
 * and returned as a stream. It mirrors SecurityRemotingClient, so both sides must be built with
 * matching protection or the serializer receives protected bytes.
 */
using System;
using System.IO;
using Common;
using Serialization.BER;
using Security.Serialization;
using Security.Interfaces;

namespace Security.Principals
{
    public class PrincipalRemotingProxy : IRemotePrincipalTerminal
    {
        private readonly IRemotePrincipalTerminal _host;
        private readonly ISecurityStreamProtection _protection;

        /// <summary>
        /// The protection is optional: null makes every exchange plain serialized messages in both
        /// directions.
        /// </summary>
        public PrincipalRemotingProxy(IRemotePrincipalTerminal host, ISecurityStreamProtection protection)
        {
            _host = host;
            _protection = protection;
        }

        public object Transact(object oreq)
        {
            // A byte array is wrapped in a MemoryStream, so the stream branch below handles both
            // accepted input forms.
            if (oreq is byte[] b)
            {
                oreq = new MemoryStream(b);
            }

            if (oreq is Stream inStream)
            {
                Stream decryptedInStream;
            
                if (_protection != null)
                {
                    decryptedInStream = _protection.UnProtect(inStream);
                }
                else
                {
                    decryptedInStream = inStream;
                }

                Stream outStream;
            
                ServiceMessage request = new ServiceMessageSerializer().Deserialize(decryptedInStream);

                // The host's reply is cast to ServiceResponse, so a reply of any other type fails
                // here with an InvalidCastException before anything is serialized.
                ServiceMessage response = (ServiceResponse) _host.Transact(request);
                
                outStream = new MemoryStream();
                new ServiceMessageSerializer().Serialize(response, outStream);
                // The stream is rewound after writing so that Protect, or the caller when there is
                // no protection, reads the response from its first byte.
                outStream.Position = 0;
            
                Stream encryptedOutStream;

                if (_protection != null)
                {
                    encryptedOutStream = _protection.Protect(outStream);
                }
                else
                {
                    encryptedOutStream = outStream;
                }
            
                return encryptedOutStream;
            }
            else
            {
                throw new ArgumentException($"E3085-02: principal remoting server argument [{oreq}] was not accepted.");
            }
        }
    }
}
