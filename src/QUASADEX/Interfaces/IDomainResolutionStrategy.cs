/*
 * Policy for domain resolution made of three read-only permission flags and a lookup that maps a
 * domain service specifier to a service locator.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface IDomainResolutionStrategy
    {
        #region Members

        bool AllowPlatformIdentityLocatorOverrides { get; }

        bool AllowAcquireUnknownDomains { get; }

        bool AllowAcquireDomainsAtThisPlace { get;}

        /// <summary>
        /// The boolean result reports whether a locator was found, and the locator itself comes
        /// back through the out parameter.
        /// </summary>
        bool QueryDomainService(
            DomainServiceSpecifier ds,
            out ServiceLocator locator);
        #endregion
    }
}
