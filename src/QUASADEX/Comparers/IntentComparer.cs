/*
 * Decides whether a granted intent covers a requested one. Runtime types must match exactly. For
 * domain intents the domain names must also match, unless the granted name is null, which covers
 * any domain: granted null against requested "a" gives true, while "a" against "b" gives false.
 */
namespace QUASADEX.Comparers {
    using System;
    using System.Linq;
    using QUASADEX.Commands;
    using QUASADEX.StereoTypes;

    public static class IntentComparer {
        public static bool IsCompatibleIntent(StereoType granted, StereoType requested) {
            var result = false;
            if (requested.GetType() == granted.GetType()) {
                if (!(granted is DomainIntent di)) {
                    result = true;
                }
                else {
                    if (requested is DomainIntent domainRequested) {
                        result = domainRequested.DomainName == di.DomainName || di.DomainName == null;
                    }
                    else {
                        throw new InvalidOperationException("E2537-07: intent comparer expected domain-intent.");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when at least one requested intent is compatible; an empty array gives false.
        /// </summary>
        public static bool IsCompatibleIntent(StereoType granted, StereoType[] requested) => requested.Any(
            r => IsCompatibleIntent(granted, r));
    }
}
