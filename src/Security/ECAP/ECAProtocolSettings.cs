/*
 * Holds a fixed tweak, derived from a constant string by ToSHA256.
 */
using Common;

namespace Security.ECAP {
    internal static class ECAProtocolSettings {
        public static readonly byte[] AuthenticationProtectionTweak = "quasadex:ECAP:1733".ToSHA256();
    }
}
