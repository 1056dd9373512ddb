/*
 * Pairs one request with its status lookup result and the time of that lookup.
 */
using System;
using Serialization.BER;
using Communication.Server.DIGID.Commands;

namespace Communication.Server.DIGID.OCSP
{
    internal class SingleResponse
    {
        public Request Request;
        public DateTime ThisUpdate;
        public CertificateStatusInfo Status;
    }
}
