/*
 * Orders and hashes strings with the invariant culture, ignoring case, so Equals and GetHashCode
 * agree and instances suit sorted and hashed collections of names.
 */
using System;
using System.Collections.Generic;

// File names are case insensitive when compared.

namespace DORLERIA.Comparers
{
  public class FileNameComparer :
    IComparer<String>,
    IEqualityComparer<String>
  {
    public int Compare(string x, string y)
    {
      return StringComparer.InvariantCultureIgnoreCase.Compare(x, y);
    }

    public bool Equals(string x, string y)
    {
      return Compare(x, y) == 0;
    }

    public int GetHashCode(string obj)
    {
      return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
    }
  }
}
