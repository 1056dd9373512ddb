using System.Linq;

namespace QUASADEX.Commands {
    /// <summary>
    /// Identifier given by its bytes; two identifiers with equal bytes are equal, so it can key a
    /// map.
    /// </summary>
    public class BinaryIdentifier {
        public byte[] Data;

        public override bool Equals(object obj) {
            return obj is BinaryIdentifier other && Data != null && other.Data != null && Data.SequenceEqual(other.Data);
        }

        public override int GetHashCode() {
            int hash = 1;
            foreach (var b in Data ?? new byte[0])
                hash = hash * 47 + b;
            return hash;
        }
    }
}
