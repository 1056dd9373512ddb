using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Extensions;
using Common;


namespace QUASADEX.Identity.Strategies
{
    /// <summary>
    /// Provide support for the definition of how domain resolutions are to be performed.
    /// </summary>
    [IncludeType(typeof(DefaultDomainResolutionStrategy))]
    [IncludeType(typeof(SuperiorDomainResolutionStrategy))]
    public abstract class DomainResolutionStrategy : Interfaces.IDomainResolutionStrategy
    {
        /// <summary>
        /// Gets a value indicating whether or not performing platform identity
        /// locator overrides is allowed.
        /// </summary>
        /// 
        /// <value>
        /// <c>true</c> if overrides are allowed, <c>false</c> otherwise.
        /// </value>
        public abstract bool AllowPlatformIdentityLocatorOverrides { get; }


        /// <summary>
        /// Gets a value indicating whether or not acquisition of unknown domains is allowed..
        /// </summary>
        /// 
        /// <value>
        /// <c>true</c> if unknown domain acquisitions are allowed, <c>false</c> otherwise.
        /// </value>
        public abstract bool AllowAcquireUnknownDomains { get; }


        /// <summary>
        /// Gets a value indicating whether or not domains may be acquired at this place.
        /// </summary>
        /// 
        /// <value>
        /// <c>true</c> if domains can acquired at this place, <c>false</c> otherwise.
        /// 
        /// <para>
        /// This applies to places that are capable of acquiring domains because this
        /// system establishes and referentially maintains a location service or address
        /// space for domains.
        /// </para>
        /// </value>
        public virtual bool AllowAcquireDomainsAtThisPlace => false;


        /// <summary>
        /// Query a service that provides a domain.
        /// </summary>
        /// 
        /// <param name="ds">
        /// The domain service specifier.
        /// </param>
        /// 
        /// <param name="locator">
        /// Receives the location, or <c>null</c> if none.
        /// </param>
        /// 
        /// <returns>
        /// <c>true</c> if service provided, <c>false</c> otherwise.
        /// </returns>
        public virtual bool QueryDomainService(DomainServiceSpecifier ds, out ServiceLocator locator)
        {
            // The base strategy offers no domain service; subclasses override this to return a
            // locator.
            locator = null;
            return false;

        } //QueryDomainService()

    } //class
} //ns
