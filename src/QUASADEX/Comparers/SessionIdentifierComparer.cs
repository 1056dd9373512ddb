/*
 * Equates session identifiers by their Data bytes through ByteArrayComparer, and matches binary
 * identifiers against typed prefixes of their Base32 text.
 */
namespace QUASADEX.Comparers {
    using System;
    using System.Collections.Generic;
    using QUASADEX.Commands;
    using Common;

    public class SessionIdentifierComparer: IEqualityComparer<SessionIdentifier> {
        public bool Equals(SessionIdentifier x, SessionIdentifier y) {
            return new ByteArrayComparer().Equals(x.Data, y.Data);
        }

        public int GetHashCode(SessionIdentifier obj) {
            return new ByteArrayComparer().GetHashCode(obj.Data);
        }

        public static bool MatchPrefix(BinaryIdentifier binary, string prefix) {
            // Normalizes the prefix first, so ab-cd becomes ABCD; an empty prefix matches every
            // identifier.
            prefix = prefix.Replace("-", "").ToUpper();
            return binary.Data.ToBase32().StartsWith(prefix);
        }
    }
}
