namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using QUASADEX.Exceptions;
    using QUASADEX.Interfaces;
    using QUASADEX.Commands;
    using global::Security.ECIC.Elements;
    using global::Security.ECIC;
    using Security;
    using QUASADEX.Extensions;
    using QUASADEX.Commands.Identifiers;
    using QUASADEX.Commands.Identity;

    /// <summary>
    /// Defines an intermediate asset implementation supporting the asset-query feature.
    /// </summary>
    internal abstract class AuthorityHandle04AssetQuery : AuthorityHandle02Domains, ISupportAssetQuery
    {
        protected AuthorityHandle04AssetQuery(IExecutionTarget et) : base(et)
        {
        }

        /// <summary>
        /// Answer true iff we 1) can accept the argument as a supported test and 2) the requestor is OK.
        /// </summary>
        /// <param name="argument">The selector to match.</param>
        /// <param name="requestor">The object request this query.</param>
        /// <returns>True if we can handle the argument and requestor; false otherwise.</returns>
        public bool Match(object argument, object requestor)
        {
            //FIRST: validate requestor
            if (!IsAcceptableAssetRequestor(requestor))
                return false;
            // The requestor is checked before the argument, so an unacceptable requestor gets
            // false even for a supported selector.
            switch (argument)
            {
                // SUPPORTED: hosted identity selectors
                case HostedIdentitySelector selector:
                    // Only the selector's domain is compared; the identity name itself is not
                    // checked here.
                    return MatchHostedIdentity(selector);

                // SUPPORTED: domain service selector e.g., authority service.
                case DomainServiceSpecifier domainservice:
                    // Matches only authority services in a supported domain; other service kinds
                    // are refused.
                    return MatchDomainService(domainservice);

                // fail!
                default:
                    return false;
            }
        }

        private bool IsAcceptableAssetRequestor(object argument)
        {
            // Acceptance is decided by the converter against this authority's Target.
            return AssetRequestorConverter.MatchTarget(Target, argument);
        }

        /// <summary>
        /// Answers true on a match.
        /// </summary>
        private bool MatchDomainService(
            DomainServiceSpecifier argument
            )
        {
            // We respond if the service is an authority and its within
            // my selector domain.
            return argument.Specifier is AuthorityServiceSpecifier 
                && IsDomainSupported(argument.Domain);
        }

        /// <summary>
        /// Answers true on a match.
        /// </summary>
        private bool MatchHostedIdentity(
          HostedIdentitySelector argument)
        {
            return IsDomainSupported(argument.Domain.Domain);
        }
    }
}
