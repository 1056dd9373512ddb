using QUASADEX;
using QUASADEX.Commands.Console;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Security;
using Common;
using Communication.Interfaces;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Operations;
using Communication.Server.OAUTH;
using Communication.Server.OAUTH.Commands;
using Security.Interfaces;
using System;
using System.Collections.Generic;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// Provides a controller for the DigitalIdentity execution model that can be hooked to a CompositeTarget
	/// for enabling digital identity handling and related operations.
	/// </summary>
	/// <seealso cref="IExecutionController" />
	public class DigitalIdentityController
		: IDigitalIdentityController
		, IExecutionController
		, IExecutionControllerCommands
	{
		/// <summary>
		/// Null until Initialize runs, so PairingManager must not be read before then.
		/// </summary>
		private Lazy<OpenIdentityPairingManager> _pairingmanager;

        protected ISecurityConverter SecurityConverter 
			=> ObjectFactory.GetService<ISecurityConverter>();

        /// <summary>
        /// Initializes the controller in the context of a specified composite target.
        /// </summary>
        /// <param name="et">A CompositeTarget with which the controller can relate.</param>
        public Object Initialize(IExecutionTarget et)
        {
			// Creation is deferred, so the pairing manager is only built if a validate command
			// actually needs it.
			_pairingmanager = new Lazy<OpenIdentityPairingManager>(() => new OpenIdentityPairingManager(et));
			return null;
        }

        /// <summary>
        /// Gets a sequence of commands supported by this target type supporting a dynamic request for all
        /// available command definitions supported by the target.
        /// </summary>
        /// <returns>A sequence of commands supported by the target.</returns>
        public IEnumerable<Type> GetCommands() => new DigitalIdentityCommandTypeSet().GetTypes();

		/// <summary>
		/// Accessing this before Initialize fails, because _pairingmanager has not been assigned
		/// yet.
		/// </summary>
		private OpenIdentityPairingManager PairingManager => _pairingmanager.Value;

        protected virtual Object ExecuteDigitalIdentityHandler(IExecutionContext ec, DigitalIdentityHandlerFactory node)
        {
            // Each handler operation is configured from the command node before Execute is called.
            return new DigitalIdentityHandlerOperation(ec, null)
                .WithPasswordIdentity(node.PasswordManagerIdentity)
                .WithKeyStoreCollection(node.Collection)
                .WithActivationSender(node.ActivationSender)
                .Execute();
        }

        protected virtual Object ExecuteOAuthTokenHandler(IExecutionContext ec, OAuthTokenHandlerFactory node)
            => new OAuthTokenHandlerOperation(ec, null)
                .WithNode(node)
                .Execute();

        protected virtual Object ExecuteOAuthHandshakeHandler(IExecutionContext ec, OAuthHandshakeHandlerFactory node)
            => new OAuthHandshakeHandlerOperation(ec, null)
                .WithNode(node)
                .Execute();

        /// <summary>
        /// Builds the password service from the managing principal and the key store container
        /// named in the specifier.
        /// </summary>
        protected virtual PasswordService ExecuteDigitalIdentityPasswordService(IExecutionContext ec, DigitalIdentityPasswordServiceSpecifier node)
        {
            var managingprincipal = SecurityConverter.ConvertToPrincipalHandle(ec, node.PasswordManagerIdentity, false);
            var managerscontainer = SecurityConverter.ConvertToKeyStoreContainerHandle(ec, node.Collection);
            return new PasswordService(managingprincipal, managerscontainer);
        }

        protected virtual Object ExecutePreferenceRepositoryCreate(IExecutionContext ec, PreferenceRepositoryCreateCommand node) 
			=> new PreferenceRepositoryCreateOperation(ec, null)
				.WithNode(node)
				.Execute();

        protected virtual Object ExecuteDigidControl(IExecutionContext ec, DigidControlCommand node)
        {
            return new DigidControlOperation(ec, null)
                .WithNode(node)
                .Execute();
        }

        /// <summary>
        /// Validation shares the single pairing manager created for this controller.
        /// </summary>
        protected virtual Object ExecuteOpenIdentityValidate(IExecutionContext ec, OpenIdentityValidateCommand node)
            => new OpenIdentityValidateOperation(ec, null)
                .WithPairingManager(PairingManager)
                .WithNode(node)
                .Execute();

        /// <summary>
        /// Executes the OAuth service binding specifier.
        /// </summary>
        /// <param name="ec">The execution context.</param>
        /// <param name="node">The specifier holding the profile descriptor.</param>
        /// <returns>The service binding for the described profile.</returns>
        protected virtual Object ExecuteOAuthServiceBinding(IExecutionContext ec, OAuthServiceBindingSpecifier node)
            => new OAuthServiceBinding(node.Descriptor);
	}
}
