/*
 * Validates a subscriber name during the issuing protocol. The name is converted to an identity
 * selector, checked according to its kind and returned in canonical form. Along the way, the
 * protocol's RequestedClass result is stored on the context entry for later use. Hosted names need
 * a supported domain, and host names also need AcceptHostNames. Anonymous names need
 * EnableAnonymousSubscribers. Any other kind of selector is rejected. The class itself is checked
 * later by ValidateClassIdentifier when constraints are populated.
 */
namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using Common;
    using QUASADEX.Interfaces;
    using QUASADEX.Exceptions;
    using QUASADEX.Commands.Identity;
    using QUASADEX.Extensions;
    using QUASADEX.Commands;

    /// <summary>
    /// Defines an authority that supports subscribers.
    /// </summary>
    internal abstract class AuthorityHandle09Subscriber :
      AuthorityHandle08Constraints
    {
        protected AuthorityHandle09Subscriber(
            IExecutionTarget et
            )
          : base(et)
        {
        }
        public override string ValidateSubscriberName(
            global::Security.Interfaces.ISecurityProtocolTerminal context,
            string name
            )
        {
            var selector = IdentityConverter.ConvertToSelector(name);
            switch (selector)
            {
                // SUPPORTED: hosted name
                case HostedIdentitySelector s:
                    ValidateHostedSubscriberName(s);
                    break;

                // SUPPORTED: anonymous name
                case AnonymousIdentitySelector s:
                    ValidateAnonymousSubscriberName(s);
                    break;
                default:
                    throw new CertificateArgumentException($"E2211-13: unsupported subscriber name {name.Quote()}.");
            }
            // The canonical name is computed first but returned only after the requested-class
            // step has succeeded.
            var result = IdentityConverter.ConvertToCanonicalName(selector);
            ValidateRequestedClass(context);
            return result;
        }

        protected override string ValidateClassIdentifier(string argument)
        {
            // Lower-casing first means "Primary" and "PRIMARY" both match, and the returned
            // identifier is the lower-case form, for example "primary".
            argument = argument.ToLower();
            switch (argument)
            {
                case DefaultCertificateClassIdentifier:
                case "primary":
                    break;
                default:
                    throw new ArgumentException($"E2211-17: certificate class {argument.Quote()} was not supported.");
            }
            return argument;
        }

        private void ValidateRequestedClass(global::Security.Interfaces.ISecurityProtocolTerminal context)
        {
            // A null result means no class was requested; the context entry is then left
            // unchanged, and the default class applies later.
            var val = context.GetResult(nameof(global::Security.ECAP.ECAProtocolAuthority.RequestedClass));
            switch (val)
            {
                case null:
                    break;
                case string s:
                    // The value is stored without validation here; ValidateClassIdentifier checks
                    // it when the class constraint is built.
                    GetContextEntry(context).RequestedClass = s;
                    break;
                default:
                    throw new ArgumentException($"E2211-16: requested class argument [{val}] was not accepted.");
            }
        }

        private void ValidateAnonymousSubscriberName(AnonymousIdentitySelector selector)
        {
            // Only the value true accepts the name, and it logs a warning when it does; false
            // throws.
            switch (EnableAnonymousSubscribers)
            {
                case true:
                    Warning($"W2211-12: accepted anonymous subscriber name {selector.Name.Quote()}.");
                    return;
                default:
                    throw new AuthoritySubscriberNameException("E2211-14: anonymous subscriber was not supported.");
            }
        }

        private void ValidateHostedSubscriberName(HostedIdentitySelector selector)
        {
            string message;
            var name = selector.Name;
            // Host names are rejected before the domain check unless AcceptHostNames is set.
            if (selector is HostIdentitySelector && !AcceptHostNames)
            {
                message = $"E2175-10: cannot accept hostname {name.Quote()} due settings, use ACCEPT HOST option in AUTHORITY CREATE.";
                Warning(message);
                throw new AuthoritySubscriberNameException(message);
            }
            // IsDomainSupported also accepts any domain once a "*" suffix has been added.
            if (!IsDomainSupported(selector.Domain.Domain))
            {
                message = $"E2175-09: subscriber-name {name.Quote()} was not accepted, domain {selector.Domain.Domain.Name.Quote()} not hosted here, use SUFFIX with AUTHORITY CREATE";
                Warning(message);
                throw new AuthoritySubscriberNameException(message);
            }
        }
    } // endclass
}
