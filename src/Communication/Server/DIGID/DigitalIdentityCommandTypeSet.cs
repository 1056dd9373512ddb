/*
 * Lists the command, specifier, preference and result types of the digital identity execution
 * model, which the controller's GetCommands exposes through GetTypes, and adds one nested
 * interface type set for session authentication.
 */
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Security;
using QUASADEX.Configuration;
using QUASADEX.Configuration.InterfaceTypeSets;
using Common;
using Communication.Server.DIGID.Commands;
using Communication.Server.OAUTH.Commands;
using System;
using System.Collections.Generic;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// Provides the set of command types supported by the DigitalIdentity
	/// execution model.
	/// </summary>
	public class DigitalIdentityCommandTypeSet : ICompositeTypeSet
	{
		/// <summary>
		/// Being an iterator, this sequence is rebuilt on every enumeration rather than cached, and
		/// a type that is not yielded here or reached through a nested set is not part of this set.
		/// </summary>
		public IEnumerable<Type> GetAdditionalTypes()
		{
            yield return typeof(HtmlContentSpecifier);

            yield return typeof(DigitalIdentityHandlerFactory);
            yield return typeof(OAuthTokenHandlerFactory);
            yield return typeof(OAuthHandshakeHandlerFactory);
            yield return typeof(DigitalIdentityPasswordServiceSpecifier);
            yield return typeof(VirtualNamespaceServiceSpecifier);
            yield return typeof(OAuthProfileDescriptor);
            yield return typeof(OAuthServiceBindingSpecifier);

			yield return typeof(AcceptorPreference);
			yield return typeof(AcceptorInviterPreference);

			yield return typeof(OpenIdentityValidateCommand);
            yield return typeof(OpenIdentityPrincipalKeyInfo);
            yield return typeof(OpenIdentityPrincipalInfo);
            yield return typeof(OpenIdentityStatusResult);
            yield return typeof(OpenIdentityIndicationResult);
            yield return typeof(OpenIdentityStatusCode);
            yield return typeof(OpenIdentityClientLocator);

            yield return typeof(OpenIdentityInvitation);
            yield return typeof(OpenIdentityProviderProposal);
            yield return typeof(OpenIdentityServiceRedirector);
            yield return typeof(OpenIdentityValidateCommand);
            yield return typeof(OpenIdentityClientLocator);

            yield return typeof(PreferenceRepositoryCreateCommand);
            yield return typeof(DigidControlCommand);            
            yield return typeof(DigidStatusResult);
        }

		/// <summary>
		/// GetTypes does not return GetAdditionalTypes directly but goes through GetAllTypes on
		/// this set, so that is where the final type list is assembled.
		/// </summary>
		public IEnumerable<Type> GetTypes()
		{
			return this.GetAllTypes();
		}

        /// <summary>
        /// Only one nested set is yielded; types it supplies are reached through it rather than
        /// listed above.
        /// </summary>
        public IEnumerable<ITypeSet> GetTypeSets()
        {
            yield return new SessionAuthenticationInterfaceTypeSet();
        }
    }
}
