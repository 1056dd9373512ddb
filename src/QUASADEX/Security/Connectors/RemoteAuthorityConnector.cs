/*
 * Talks to an authority on a remote execution target over the network. Initialize runs the base
 * setup, then asks the remote for the realm's authority certificate information and processes its
 * status. Transact wraps each message in a request and unwraps the result. Clone builds a new
 * connector for the same local and remote targets.
 */
using System;
using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Common;
using Security;
using QUASADEX.Extensions;

namespace QUASADEX.Security.Connectors
{
	internal class RemoteAuthorityConnector : QUASADEX.Security.Abstract.AuthorityConnector
	{
		public RemoteAuthorityConnector(IExecutionTarget local, IExecutionTarget remote, AuthorityConnectorParameters p) : base(local,p)
		{
			_remote  = remote ?? throw new System.ArgumentNullException();
		}

		public override string URI
		{
			get
			{
				// Uses the remote's own URI when it exposes one; otherwise it builds one from the
				// remote's string form.
				return _remote is IObjectWithURI u?
					u.URI:
					$"quasadex:remote:[{_remote}].";
			}
		}

		protected IExecutionTarget Remote
		{
			get
			{
				return _remote;
			}
		}
		
		private readonly IExecutionTarget _remote;

		public override void Initialize(IKeyStoreHandle store, object options, IExecutionContext ecrequesting)
		{
			base.Initialize(store,options,ecrequesting);

			// Request the authority certificate and process its status.

			AuthorityCertificateInformation authoritycertinfo;

			(Remote).ExecuteExtract(new AuthorityStatusCommand()
			{
				Subject = Realm,
				Arguments =
				{ typeof(AuthorityCertificateInformation) },
			},out authoritycertinfo);

			ProcessAuthorityCertificateStatus(authoritycertinfo);
		}
		public override object Transact(object mbin)
		{
			var request  = CreateRequest(mbin);
			// Network execution options are passed here, unlike the base execution used by the
			// local connectors.
			var response = (CommandResult)_remote.Execute(request,ExecutionOptions.Network);

			return ExtractResponse(response);
		}

		public override IAuthorityConnector Clone(ISecurityPrincipal caller, AuthorityConnectorParameters p)
		{
			// A null parameter object is replaced with a new one, and a caller's object is changed
			// in place. Only a null Realm or RequestedName falls back to this connector's value,
			// so values the caller supplies win.
			p = p ?? new AuthorityConnectorParameters();
			p.Realm = p.Realm ?? Realm;
			p.RequestedName = p.RequestedName ?? RequestedName;

			return new RemoteAuthorityConnector(Target,Remote,p);
		}
	}
}
