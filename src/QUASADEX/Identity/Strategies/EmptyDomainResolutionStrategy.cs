using QUASADEX.Operations;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Extensions;
using QUASADEX.Serialization;
using Common;
using QUASADEX.Commands.Identity.Parameters;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Content;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Interfaces.Converter;

namespace QUASADEX.Identity.Strategies
{
    /// <summary>
    /// Provide an empty domain resolution strategy.
    /// </summary>
    /// <remarks>
    /// The empty strategy provides no capabilities.
    /// </remarks>
    class EmptyDomainResolutionStrategy : DomainResolutionStrategy
    {
        /// <inheritdoc/>
        public override bool AllowPlatformIdentityLocatorOverrides => false;


        /// <inheritdoc/>
        public override bool AllowAcquireUnknownDomains => false;
    
    } //class
} //ns
