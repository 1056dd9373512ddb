using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;

using Security;
using Security.Interfaces;
using Security.Interfaces.Passwords;
using Communication.Interfaces;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// <c>PasswordService</c> provides the method to answer a password challenge.
	/// </summary>
	public class PasswordService : Handle, IPasswordService, IServiceProvider, IOAuth2ProfileManager
	{
		readonly IPrincipalHandle _identity;

		readonly IKeyStoreContainerHandle _collection;

		/// <summary>
		/// Gets the underlying user identity.
		/// </summary>
		/// <value>The underyling user identity.</value>
		public ISecurityPrincipal Identity
		{
			get { return _identity; }
		}

		/// <summary>
		/// Gets or sets the replacement sender of activation messages.
		/// </summary>
		public object ActivationSender { get; set; }
			
		/// <summary>
		/// Initializes a new instance of the <see cref="PasswordService"/> class.
		/// </summary>
		/// <param name="identity">Identity.</param>
		/// <param name="collection">Collection.</param>
		public PasswordService(IPrincipalHandle identity, IKeyStoreContainerHandle collection)
		: base(identity.Target)
		{
			// The base is built on the identity's target, so Target here and in GetService is the
			// identity's. The dependency is registered before the service attaches itself to the
			// identity.
			_identity = identity;

			_collection = collection;

			// M5012-01: Depends on the identity principal.
			AddDependOn(_identity);

			// M5012-03: Reverse attachment of this object to the identity principal.
			_identity.AttachObject(this, HandleAttachOption.visible);
		}

		/// <summary>
		/// This description describes the actual type of the concrete object class. This is
		/// often combined with a Stereotype cast to an extended class implementation.
		/// </summary>
		/// <returns>Type of object containing item.</returns>
		public override StereoType GetKind()
		{
			return new PasswordServiceManagerStereoType();
		}

		/// <summary>
		/// Creat a password context for the identity's password service.
		/// </summary>
		/// <returns>The context.</returns>
		public IPasswordContext CreateContext()
		{
			var context = new DigitalIdentityPasswordContext(this);

			return context;
		}

		/// <summary>
		/// This method is used when the identity is enrolling for activation. It is used to 
		/// cause the service to deliver an activation code. It returns the activation code.
		/// </summary>
		public string SendActivationCode(string subscribername)
		{
			// CS-310 L+-1918: Generate an ActivationSend command object for the service.
			var command = new ActivationSendCommand();
			
			command.Sender = this.ActivationSender;
			
			command.SubscriberName = subscribername;

			command.Context = this;

			// CS-312 L-1919: push the send command towards the target.
			this.Target.ExecuteExtract(command, out ActivationSendResult result);

			// The code comes from the ActivationSendResult that ExecuteExtract fills in.
			return result.ActivationCode;
		}

		/// <summary>
		/// Implementation of <see cref="IServiceProvider"/> supports retrieving available services
		/// </summary>
		/// <param name="stype">Require service type</param>
		/// <returns>Object describing available service, or null if not supported.</returns>
		public object GetService(Type stype)
		{
			// Order matters here. Any type this class already satisfies returns this before the
			// key store or the identity is asked, so neither can answer for IPasswordService or
			// IServiceProvider.
			if (stype.IsAssignableFrom(GetType()))
			{
				return this;
			}
			else if (stype == typeof(IActivationManager))
			{
				// A new ActivationManager is created on every request.
				return new ActivationManager(Target);
			}
			// M++212-03: Direct key store management to the identity's  store.
			// N.B. Do NOT give access to the collection as well.
			else if (stype == typeof(IKeyStoreManager) || stype == typeof(ICollectionPrincipalFactory))
			{
				// Only these two types reach the collection. Every other type falls through to the
				// identity, so the rest of the collection stays out of reach.
				return (_collection as IServiceProvider).GetService(stype);
			}
			else if (stype == typeof(IExecutionTarget))
			{
				return Target;
			}
			else
			{
				return (_identity as IServiceProvider).GetService(stype);
			}
		}
		
		/// <summary>
		/// Gets the service profiles.
		/// </summary>
		/// <returns>list of service descriptors.</returns>
		public IEnumerable<IOAuth2ServiceProfile> GetServiceProfiles()
		{
			// Always throws. A profile can only be opened by client id and secret.
			throw new NotSupportedException("service profile enumeration is not supported.");
		}
		
		/// <summary>
		/// Opens the service profile from the client id and secret.
		/// </summary>
		/// <returns>service profile DTO</returns>
		/// <param name="clientid">Client identifier.</param>
		/// <param name="clientsecret">Client secret.</param>
		public IOAuth2ServiceProfile OpenServiceProfile(string clientid, string clientsecret)
		{
			// The id and secret are copied into the profile without any check, and every call
			// returns a new object.
			var p = new OAuthServiceProfile();
			
			p.ClientID = clientid;
			
			p.ClientSecret = clientsecret;
			
			return p;
		}
    }
}
