/*
 * Compares X.500 distinguished names by their exact encoded bytes, so names that differ only in
 * encoding count as unequal. Hashing uses the same bytes, so equal names always hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Common;

namespace DORLERIA.Security
{
  internal class DistinguishedNameComparer : IEqualityComparer<X500DistinguishedName>
  {
    /// <summary>
    /// Static form of Equals for callers that have no comparer instance.
    /// </summary>
    public static bool AreEqual(X500DistinguishedName x, X500DistinguishedName y)
    {
      return x.RawData.SequenceEqual(y.RawData);
    }

    public bool Equals(X500DistinguishedName x, X500DistinguishedName y)
    {
      return x.RawData.SequenceEqual(y.RawData);
    }

    public int GetHashCode(X500DistinguishedName obj)
    {
      return ByteArrayComparer.GetHashCodeStatic(obj.RawData);
    }
  }
}
