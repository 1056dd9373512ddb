/*
 * Compares and hashes strings without regard to case under the invariant culture, so one instance
 * can both sort names and key sets or dictionaries.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Comparers
{
    public class FileNameComparer : IComparer<String>, IEqualityComparer<string>
    {
        public int Compare(string? x, string? y)
        {
            return StringComparer.InvariantCultureIgnoreCase.Compare(x, y);
        }

        public bool Equals(string? x, string? y)
        {
            return this.Compare(x, y) == 0;
        }

        /// <summary>
        /// Uses the same comparer as Compare, so names that compare equal, such as "A.txt" and
        /// "a.TXT", also hash alike.
        /// </summary>
        public int GetHashCode(string obj)
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj);
        }
    }
}
