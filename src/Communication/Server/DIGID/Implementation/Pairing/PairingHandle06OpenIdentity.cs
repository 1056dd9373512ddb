using QUASADEX;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security.OpenIdentity;
using QUASADEX.Commands.Security.OpenIdentity.Results;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using Common;
using Communication.Interfaces;
using Communication.Server.DIGID.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Communication.Server.DIGID.Implementation.Pairing
{
    // -----------------------------------------------------------------------------------------------------------
    // OpenIdentity-related functionality.

    //
    // Partial implementation of PairingHandle with support of OpenIdentity.
    //
    // This module provides OpenIdentity-related functionality for pairing handle.
    // The client side will most likely need to obtain the collection of OAuth 2.0 providers that are configured.
    // But, it might also need to present the tokenURI for the IdentityPool token in addition to the OAauthProviders.
    // The server side must validate the collection of endpoints that are proposed by the client.
    // Before the session is completed the server side produce the SessionAuthenticationData.
    //
    // The code in this module support the following original conditions:
    //  - redirectURI is supported
    //  - OAuth 2.0 providers are supported.
    //
    // The communication interface supports two forms of OAuth 2.0 authentication attempts:
    // - The client is assumed to be captive, without knowledge of the http_provider.
    // - User is already logged in to one or more OAuth 2.0 providers.
    //
    internal abstract class PairingHandle06OpenIdentity : PairingHandle05Authentication
    {
        /// <summary>
        /// Filled once by InquireOAuthMethodDescriptors and then used read-only to look providers
        /// up by ProviderID; a second inquiry replaces the whole list.
        /// </summary>
        private readonly List<OAuthMethodDescriptor> _descriptors;
        /// <summary>
        /// Grows by one entry per provider registered successfully. It is never cleared here, so
        /// registering the same name twice adds two proposals.
        /// </summary>
        private readonly List<OpenIdentityProviderProposal> _proposals;
        /// <summary>
        /// Set only after the inquiry returns a result. If ExecuteExtract throws, the flag stays
        /// false and the next registration asks again.
        /// </summary>
        private bool _aredescriptorsvalidated;
        /// <summary>
        /// Set only when a token has been accepted in the Invitation state. Until then it is null,
        /// and GetDelegatedAuthentication returns null.
        /// </summary>
        private SessionAuthenticationData _sad;

        /// <summary>
        /// Exposes the live list rather than a copy, so callers see proposals that are added later.
        /// </summary>
        protected override IEnumerable<OpenIdentityProviderProposal> ProviderProposals => _proposals;
        /// <summary>
        /// Used both as the RedirectURI of the inquiry and as the redirect_uri injected into every
        /// proposal, so the two always agree.
        /// </summary>
        public override string InternalTokenURI => "https://bralera.com/token";
        protected PairingHandle06OpenIdentity(IExecutionTarget et)
            : base(et)
        {
            _descriptors = new List<OAuthMethodDescriptor>();
            _proposals = new List<OpenIdentityProviderProposal>();
        }

        //
        // Called when acceptor token is obtained from the token-service.
        //
        protected sealed override void ProcessAcceptorToken(AcceptorTokenEvent e)
        {
            // The establishment might be asynchronous, so we must track.
            Exception exi = null;
            // When true, completing the event is handed to the AuthenticationStarting state, and
            // this method must not complete it itself.
            bool isasync = false;

            // Every failure is turned into an OpenIdentityException and passed to e.Complete, so a
            // bad token completes the event instead of throwing back to the caller.
            try
            {
                // Validate the content of the authentication from the acceptor.
                SessionAuthenticationData sad = ValidateSessionAuthenticationData(e.Authentication);
                // The SAD is traced before the state is checked, so a token that arrives in the
                // wrong state is still logged.
                Trace("M4088-13: pairing handle received SAD:", sad.ToDebugString());

                // The token can only be processed while awaiting the invitation.
                if (State is Invitation)
                {
                    // Extract the identity-locator from the sad.
                    IdentityLocator identityLocator = ExtractIdentityLocatorFromSAD(sad);
                    // Proceed to authenticate the identity.
                    SetState(new AuthenticationStarting(e, identityLocator));
                    // This is set only after SetState returns without throwing. If the transition
                    // fails, the catch block and the completion below still run.
                    isasync = true;
                    // Stored last, so a SAD that fails to resolve to an identity is never kept for
                    // delegation.
                    _sad = sad;
                }
                else
                {
                    // A token that arrives in any other state is rejected. The exception is caught
                    // below and the event is completed with it.
                    throw new InvalidOperationException("E2163-09: pairing cannot process token in state [" + State + "].");
                }
            }
            catch (Exception ex)
            {
                // Only the exception type name goes into the header, and the full exception goes
                // in as data.
                Warning("E2516-13: pairing token acceptor error [" + ex.GetType().Name + "]:", ex);
                exi = new OpenIdentityException("E2516-13: pairing token acceptor error.", ex);
            }

            // Complete the operation as needed.
            if (isasync == false)
            {
                // exi is null on success, so the event completes without error when the state
                // check passes but the handoff did not become asynchronous.
                e.Complete(exi);
            }
        }

        //
        // Called when policy is applied in AUTH_START to register authenticating identity-providers.
        //
        // Since Pairing is based on secondary authentication, one should think of this as providing the identityProvider node
        // with the opportunity to integrate with pairing method authentication.
        // 
        protected override void RegisterOpenIDProvider(object argument)
        {
            // When ever the RPM is going to be used to register OpenIdentity providers it will
            // need to establish the descriptors.
            InquireOAuthMethodDescriptors();

            // Handle the proposals now.
            if (argument is string providerText)
            {
                // One or more providers might be registered during the process (probably just one).
                AddOpenIDProviderForDelegationByName(providerText);
            }
            else
            {
                // Anything that is not a string, including null, is rejected here. The descriptors
                // have still been inquired first, because that call runs before this check.
                throw new ArgumentException("E2111-15: unable to register provider [" + argument + "].");
            }
        }

        //
        // Returns the SessionAuthenticationData that was used to generate the session with the acceptor.
        // This is useful so that the invitation can be delegated to the pair computer.
        // Since it has already been used one should assume the SAD is no logner valid.
        //
        protected override object GetDelegatedAuthentication() => _sad;

        //
        // Get the information about available OpenIdentity methods.
        //
        private void InquireOAuthMethodDescriptors()
        {
            // Only do it once.
            if (_aredescriptorsvalidated == false)
            {
                // The inquiry is scoped to the "digid" group with ForPairing set, and it tags
                // UserState with this handle's ID so the response can be traced back to this
                // pairing.
                OAuthMethodInquiryCommand command = new OAuthMethodInquiryCommand();
                command.OriginalURI = OriginalURI;
                command.RedirectURI = InternalTokenURI;
                command.ForPairing = true;
                command.Group = "digid";
                command.UserState = "pairing:" + ID.ToString();

                // If ExecuteExtract throws, the exception leaves RegisterOpenIDProvider before any
                // proposal is added.
                Target.ExecuteExtract(out OAuthMethodInquiryResult result, command);

                // Cache the descriptors for future use.
                _descriptors.Clear();
                // Replaces the list rather than appending to it, so a repeated inquiry cannot
                // create duplicate descriptors.
                _descriptors.AddRange(result.Methods);
                // This line is reached only after a successful inquiry.
                _aredescriptorsvalidated = true;
            }
        }

        //
        // Add a single provider by its name.
        //
        private void AddOpenIDProviderForDelegationByName(string name)
        {
            // Every failure here becomes a warning, so one unknown or broken provider never stops
            // the others from registering.
            try
            {
                // Obtain the matching oauth-method-descriptor. 
                OAuthMethodDescriptor descriptor = _descriptors
                    .Where(e => e.ProviderID == name)
                    .FirstOrDefault();

                // No descriptor was found, probably due to unconfigured oauth peer.
                if (descriptor == null)
                {
                    // The match on ProviderID is exact and case-sensitive. If several descriptors
                    // share the same ID, only the first one is used.
                    throw new NotSupportedException("E2161-31: OPENID common provider " + name.Quote() + " is not configured.");
                }

                // Convert the descriptor for this provider to proposal for this provider.
                OpenIdentityProviderProposal proposal = ConvertOAuthDescriptorToProposal(descriptor);

                // Finally add the proposal to accumulated set. In case multiple
                // providers will be proposed.
                _proposals.Add(proposal);
            }
            catch (Exception ex)
            {
                // The warning is filtered by ShowWarnings and nothing is rethrown, so the caller
                // cannot tell that the proposal was skipped.
                Warning(ShowWarnings, "W2111-16: OPENID provider " + name.Quote() + " was not created:", ex);
            }
        }

        //
        // Create an instance of OpenIdentityProviderProposal based on provided oauth descriptor.
        //
        // Computes the URI token by injecting the redirect_uri as follows:
        //  {descriptorURI}&{redirect_uri=InternalTokenURI}
        //
        private OpenIdentityProviderProposal ConvertOAuthDescriptorToProposal(OAuthMethodDescriptor descriptor)
        {
            // Compute client initial redirect for that provider, by injecting the current address as redirect.
            Uri uri = new Uri(descriptor.ActiveURI, UriKind.Absolute);
            uri = uri.AddQueryParameter("redirect_uri", InternalTokenURI);

            // Now build the ProviderProposal from the URI and the display. If not supplied
            // derive the image base on PIC and image specifics.
            OpenIdentityProviderProposal proposal = new OpenIdentityProviderProposal();
            // The proposal name is the same ProviderID that was matched, so the display and later
            // lookups use the same key.
            proposal.Name = descriptor.ProviderID;
            // The whole URI string, including the injected redirect_uri, is stored.
            proposal.AuthURI = uri.ToString();
            // A new proposal has no DisplayMinimal yet, so this always builds the img tag from the
            // provider name.
            proposal.DisplayMinimal = proposal.DisplayMinimal ?? BuildProviderDisplay(proposal);
            return proposal;
        }

        //
        // Build the display tag using HTML.
        //
        private object BuildProviderDisplay(OpenIdentityProviderProposal proposal)
        {
            // Retrieve unique away to establish provider.
            string provider = proposal.Name;

            // Create the visual display
            return "<img src=" + ("/auth/openid_" + provider + ".svg").Quote() + " style=" + "width: 48px; height: 48px;".Quote() + " title=" + provider.Quote() + "/>";
        }

        //
        // Extract identity locator using IIdentityConverter. This is not a straight-forward
        // process, so conversion is needed.
        //
        private IdentityLocator ExtractIdentityLocatorFromSAD(SessionAuthenticationData sad)
        {
            // The UPN is the only part of the SAD that is used to find the identity.
            string name = sad.UPN;

            // This is called from an asynchronous context, so we need to create a context from target.
            using (IExecutionContext context = Target.CreateContext())
            {
                // The UPN is converted to the supported identity locators.
                IEnumerable<IdentityLocator> locators = ObjectFactory
                    .GetService<IIdentityConverter>()
                    .ConvertToIdentityLocatorCollection(context, name);

                // Handle missing code, which should not happen except for bug cases.
                return
                    locators.FirstOrDefault()
                    ??
                    throw new ArgumentException("E2163-10: pairing could not obtain an identity-locator for " + name.Quote() + ".");
            }
        }

        //
        // Convert keyable data to SessionAuthenticationData. Throws InvalidCastException
        // for non-valid content.
        //
        private SessionAuthenticationData ValidateSessionAuthenticationData(object authentication)
        {
            // A direct cast, so any other type throws InvalidCastException, which
            // ProcessAcceptorToken reports. A null value passes the cast and then fails on the
            // ToDebugString call.
            return (SessionAuthenticationData)authentication;
        }
    }
}
