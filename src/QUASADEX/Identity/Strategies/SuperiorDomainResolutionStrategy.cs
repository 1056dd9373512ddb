using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Interfaces;
using Common;


namespace QUASADEX.Identity.Strategies
{
    /// <summary>
    /// Provide a superior domain resolution strategy.
    /// </summary>
    public class SuperiorDomainResolutionStrategy : DomainResolutionStrategy
    {
        /// <inheritdoc/>
        public override bool AllowPlatformIdentityLocatorOverrides => true;


        /// <inheritdoc/>
        public override bool AllowAcquireUnknownDomains => true;


        /// <inheritdoc/>
        public override bool AllowAcquireDomainsAtThisPlace => true;
    
    } //class
} //ns
