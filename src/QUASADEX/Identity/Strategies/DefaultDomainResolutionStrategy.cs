using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Identity.Strategies
{
    /// <summary>
    /// Provide a default domain resolution strategy.
    /// </summary>
    [ObjectFactory(-1)]
    class DefaultDomainResolutionStrategy : DomainResolutionStrategy
    {
        /// <summary>
        /// The locator.
        /// </summary>
        private readonly ServiceLocator _locator;


        /// <inheritdoc/>
        public override bool AllowPlatformIdentityLocatorOverrides => true;


        /// <inheritdoc/>
        public override bool AllowAcquireUnknownDomains => _locator != null;


        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        /// 
        /// <param name="locator">
        /// The locator for remote acquisition of domain(s).
        /// </param>
        public DefaultDomainResolutionStrategy(ServiceLocator locator)
        {
            // A null locator is allowed; it turns off unknown-domain acquisition and makes every
            // service query fail.
            _locator = locator;
        }


        /// <inheritdoc/>
        public override bool QueryDomainService(DomainServiceSpecifier ds, out ServiceLocator locator) => (locator = _locator) != null;

    } //class
} //ns
