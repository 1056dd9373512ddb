/*
 * Abstract base that joins IPreferenceRepository to ManagerObject and asset queries. Subclasses
 * supply the four repository operations, while the base answers Match itself. The constructor only
 * passes the execution target to ManagerObject.
 */
using System.Collections.Generic;
using QUASADEX;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Messages;
using Security.OAuth;

namespace Communication.Server.DIGID.Abstract
{
	abstract partial class PreferenceRepository : ManagerObject, IPreferenceRepository, ISupportAssetQuery
	{
		public PreferenceRepository(IExecutionTarget et) : base(et) { }
        public abstract AcceptorInviterPreference GetAcceptorInviterPreference(string acceptor, string inviter);
        public abstract void SetPreference(string acceptor, string inviter, AcceptorPreference preference);
        public abstract AccessToken CreateAccessToken(byte[] sessionkey, string qualifiedName, params string[] services);
        public abstract List<HandshakeServiceBinding> GetServiceEndPoints(string domain, string service);
		/// <summary>
		/// A query matches only when its argument is a DigidPreferenceRepositoryStereoType
		/// instance; the requestor is not consulted.
		/// </summary>
		public bool Match(object argument, object requestor) => argument is DigidPreferenceRepositoryStereoType;
    }
}
