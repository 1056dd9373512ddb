using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// Compares byte arrays by content: byte by byte, then the shorter first. Null comes before
    /// any array.
    /// </summary>
    public class ByteArrayComparer : IComparer<byte[]>, IEqualityComparer<byte[]>
    {
        public static ByteArrayComparer Instance { get; } = new ByteArrayComparer();

        public static int CompareS(byte[] x, byte[] y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            for (var i = 0; i < x.Length && i < y.Length; i++)
                if (x[i] != y[i])
                    return x[i].CompareTo(y[i]);
            return x.Length.CompareTo(y.Length);
        }

        public static int GetHashCodeStatic(byte[] data)
        {
            if (data == null) return 0;
            var h = 17;
            foreach (var b in data)
                h = h * 31 + b;
            return h;
        }

        public int Compare(byte[] x, byte[] y) => CompareS(x, y);

        public bool Equals(byte[] x, byte[] y) => CompareS(x, y) == 0;

        public int GetHashCode(byte[] obj) => GetHashCodeStatic(obj);
    }
}
