using System;
using Serialization.BER;

namespace Communication.Server.DIGID.OCSP
{
    internal class SingleResponse
    {
        public Request Request;
        public DateTime ThisUpdate;
    }
}
