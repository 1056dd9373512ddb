/*
 * User and collection key stores outrank only a temporary store or a null right side; every other
 * pairing returns false, including two stores of the same kind.
 */
namespace QUASADEX.Comparers {
    using QUASADEX.Commands.Security;

    public static class KeyStoreQualifierComparer {
        /// <summary>Checks whether left-hand argument is higher-priorized than right argument.</summary>
        public static bool IsPriorityHigher(KeyStoreSpecifier l, KeyStoreSpecifier r) {
            if (l is UserKeyStoreSpecifier) {
                return r is TemporaryKeyStoreSpecifier || r == null;
            }
            if (l is CollectionKeyStoreSpecifier) {
                return r is TemporaryKeyStoreSpecifier || r == null;
            }
            return false;
        }
	}
}
