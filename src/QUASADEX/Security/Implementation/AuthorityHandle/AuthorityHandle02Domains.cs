namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using QUASADEX.Exceptions;
    using QUASADEX.Interfaces;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Security;
    using QUASADEX.Handles;
    using Security.Implementation;
    using global::Security.Interfaces;
    using global::Security.Interfaces.Certificates;
    using global::Security.ECIC.Elements;
    using global::Security.ECIC;
    using QUASADEX.Commands.Network;
    using QUASADEX.Commands.Security.Report;
    using global::Security;
    using QUASADEX.Extensions;
    using QUASADEX.Commands.Identifiers;
    using QUASADEX.Commands.Identity;
    using QUASADEX.StereoTypes.Trust;

    internal abstract class AuthorityHandle02Domains : AuthorityHandle01State
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the Domains override always
        /// returns the same map.
        /// </summary>
        private readonly DomainTrustMap _domains;
        /// <summary>
        /// Override to provide raw access to domain end-point trust collections/
        /// </summary>
        protected override DomainTrustMap Domains => _domains;

        /// <summary>
        /// A stored "*" becomes an AnyDomainSpecifier; every other name becomes an
        /// InternetDomainSpecifier.
        /// </summary>
        public override IEnumerable<DomainSpecifier> SupportedDomains => Domains.DomainNames.Select(MakeDomainSpecifier);

        protected AuthorityHandle02Domains(IExecutionTarget et)
          : base(et)
        {
            // The map is built with the key store manager intent, the same intent later used to
            // qualify callers in IsCallerTrustedKeyStoreManager.
            _domains =  new DomainTrustMap(new KeyStoreManagerIntent(), this);
        }

        protected override bool IsDomainSupported(DomainSpecifier specifier)
        {
            // A "*" entry makes every domain count as supported, whatever name is asked for.
            return _domains.ContainsKey(specifier.Name) || _domains.ContainsKey("*");
        }

        // Operation Validators
        protected override bool TryGetDomainTrust(
            string name,
            out ITrustCollection trust
            )
        {
            // The third argument is passed as true to the map's lookup; its effect is defined by
            // DomainTrustMap.
            return Domains.TryGetCollection(name, out trust, true);
        }

        /// <summary>
        /// Overrides to add an acceptable suffix used to qualify a target.  Specifically
        /// this method accepts a string name and creates a collection for it.
        /// </summary>
        /// <param name="argument">The provided string name.</param>
        /// <exception cref="ArgumentException">Thrown if the argument is not supported.</exception>
        public override void AddSuffix(object argument)
        {
            switch (argument)
            {
                case string s:
                    // Only string suffixes are accepted; "*" stored this way makes the authority
                    // accept any domain.
                    _domains.AcquireCollection(s);
                    break;

                default:
                    throw new ArgumentException($"E2158-25: unable to use [{argument}] as a domain suffix.");
            }
        }

        protected override bool IsTrustedKeyStoreManager(
            CallerEntry entry,
            HostedIdentitySelector selector
            )
        {
            if (entry.Caller is ISecurityPrincipal caller)
            {
                // The authority's own identity is always trusted as a manager without a domain
                // lookup.
                if (caller.KeyID == Identity.KeyID)
                    return true;
                else
                    return IsCallerTrustedKeyStoreManager(caller, selector.Domain.Domain);
            }
            else
            {
                // Callers that are not security principals are accepted only on a supervisor
                // request, and that acceptance is reported in status.
                if (IsSupervisorCall(entry.Options))
                {
                    Status($"S2192-04: authority {this.Identity.Name.Quote()} activation skipped for supervisor request.");
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Tests the caller to see if it can be accepted as a trusted keystore manager.
        /// </summary>
        /// <param name="caller">The provided subscriber.</param>
        /// <param name="domspec">The provided domain specifier.</param>
        /// <returns>True if the caller can be accepted, false otherwise.</returns>
        /// <exception cref="ArgumentException">Thrown if no domain collection for domspec exists.</exception>
        private bool IsCallerTrustedKeyStoreManager(
            ISecurityPrincipal caller,
            DomainSpecifier domspec
            )
        {
            bool result = false;
            ITrustCollection trust;
            // Throws ArgumentException when the domain has no trust collection, rather than
            // returning false.
            var domain = domspec.Name;
            // Validate Domain
            if (!TryGetDomainTrust(domain, out trust))
                throw new ArgumentException($"E2164-31: domain {domain.Quote()} not hosted here.");
            // Query Domain's Authorities
            result = Domains.Qualify(domain, new KeyStoreManagerIntent(), caller);
            if (result)
                Status($"M2164-32: domain {domain.Quote()} caller {caller.Name.Quote()} accepted as intermediate.");
            else
                Warning($"W2164-33: authority [{this}] caller {caller.Name.Quote()} is not a trusted party for domain {domain.Quote()}, caller was not trusted the [{nameof(KeyStoreManagerIntent)}].");
            return result;
        }

        private DomainSpecifier MakeDomainSpecifier(string argument)
        {
            // "*" is the wildcard domain name also checked by IsDomainSupported.
            if (argument == "*")
                return new AnyDomainSpecifier();
            else
                return new InternetDomainSpecifier(argument);
        }
    }
}
