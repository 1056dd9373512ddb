using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Implementation.Client;
using Security;
using Security.Interfaces.Authentication;
using System;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// Provides an implementation of IUserInterfaceAuthenticationClient used for 
	/// performing PAKEZ authentication against a DIGID authentication server.
	/// </summary>
	internal class DigitalIdentityClient : DigitalIdentityClient0Z
    {
        /// <summary>
        /// Lazy, so the key is built on first use, after the base constructor has set Target and
        /// ID.
        /// </summary>
        private readonly Lazy<String> _sessionkey;
        public override String SessionKey => _sessionkey.Value;

        /// <summary>
		/// Initializes a new instance of the DigitalIdentityClient class with the 
		/// specified execution target.
		/// </summary>
		/// <param name="target">TheICompositeTarget which with the client 
		/// will communicate.</param>
        public DigitalIdentityClient(IExecutionTarget target) : base(target) 
        	=> _sessionkey = new Lazy<String>(BuildSessionKey);

		public override StereoType GetKind() => new AuthenticationCredentialSessionStereoType();

		/// <summary>
		/// Returns the client itself first. Principal requests get the hosted identity, but only
		/// once one is set; every other request gets null.
		/// </summary>
		public override Object GetService(Type stype)
        {
            if (stype.IsAssignableFrom(this.GetType()))
                return this;
            if (typeof(ISecurityPrincipal).IsAssignableFrom(stype) && HostedIdentity != null)
                return HostedIdentity;

			return null;
        }

        ///<inheritdoc/>
        public override void SetRequestedName(String name, String sname, String devicecid)
        {
            // Blank or null names are ignored. Otherwise the call blocks until the state machine
            // has accepted and validated the event.
            if(string.IsNullOrWhiteSpace(name) == false) {
				QueueEvent(new SetRequestedNameEvent(name,sname, devicecid)).WaitAndValidate(); 
            }
        }

        /// <summary>
        /// The order matters: the indication is cleared before the parameters and data reach the
        /// state machine, so followers see the change first.
        /// </summary>
        public override Object Process(Object data, Object parameter)
        {
            // Indicate to anyone following that something else was done to this session
            //
            QueueEvent(new ClearIndicationEvent());
            
            // Pass operation parameters to the state machine
            //
            AssignParameter(parameter);

            // Forward transport to state machine
            //
            return this.ExchangeAuthenticationData(data);
        }

        /// <summary>
        /// Provides the state machine handling of data in a response.
        /// </summary>
        private Object ExchangeAuthenticationData(Object data)
        {
            return QueueEvent(new AuthenticationDataEvent(data)).WaitAndValidate().Output;
        }

		/// <summary>
		/// Builds the session key for the client.
		/// </summary>
		/// <returns>The session identity.</returns>
		private String BuildSessionKey()
        {
            // For example "quasadex:digid:session:client:<base32 target id>:<ID>". The cast throws if
            // the target identifier is not a BinaryIdentifier.
            return new[] {
					"quasadex", "digid", "session", "client",
					((BinaryIdentifier)this.Target.TargetIdentifier).Data.ToBase32(), this.ID.ToString()
				}.ToSeparatorList(":");
        }
    }
}
