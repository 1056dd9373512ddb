/*
 * Top-level serialized certificate: the certificate method plus the entry chain, root first, as
 * written by GetEncodedCertificate and read by Load.
 */
using Security.Methods;
using Security.Serialization;
using System.Collections.Generic;

namespace Security.ECIC.Elements
{
[BERProtocolSerialization((SecuritySerializationIdentifier) 30)]
public class CertificateBody {
    [global::Serialization.BERSerialization(1)] 
    public CertificateMethod      Method;

    [global::Serialization.BERSerialization(2)] 
    public List<ImplicitCertificate> Chain = new List<ImplicitCertificate>();
}
}
