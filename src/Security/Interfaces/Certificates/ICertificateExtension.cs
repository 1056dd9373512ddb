using Common;
using Serialization.BER;
using System;
using System.Linq;using System.Text;

namespace Security.Interfaces.Certificates
{
    // a certificate extension defines 4 things:
    // 1: its object identifier. (i.e 1.2.3.4.5)
    // 2: its name (read only) - e.g subject key identifier or similar OR "unknown"
    // 3: the requirement to be critical.
    // 4: the der encoded bytes of the value structure.
    public interface ICertificateExtension
    {
        // the objectidentifier statement that allows for a unique global specification.
        ObjectIdentifier ID { get; }
        // gt the cs friendly display name.
        String DisplayName { get; }
        // get or set the node that must be DER decoded.
        Byte[] RawData { get; set; }
        // save the instance to a node.
        BERNode ToNode();
    }
}
