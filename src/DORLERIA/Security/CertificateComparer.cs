/*
 * Treats two X509Certificate2 instances as equal when their certificate hashes match byte for
 * byte, and hashes them from the same bytes so that sets and dictionaries agree.
 */
using System.Collections.Generic;

using Common;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security
{
  public class CertificateComparer : IEqualityComparer<X509Certificate2>
  {
    public bool Equals(X509Certificate2 x, X509Certificate2 y)
    {
      return ByteArrayComparer.CompareS(x.GetCertHash(), y.GetCertHash()) == 0;
    }
    public int GetHashCode(X509Certificate2 obj)
    {
      return ByteArrayComparer.GetHashCodeStatic(obj.GetCertHash());
    }
  }
}
