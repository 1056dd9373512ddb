/*
 * Relays authority messages through a local execution target. Each Transact wraps the message in a
 * request addressed to one remote session and then unwraps the command result.
 */
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Security.Connectors
{
	internal class ExecutionTargetAuthorityConnector : QUASADEX.Security.Abstract.AuthorityConnector
	{
		public ExecutionTargetAuthorityConnector(IExecutionTarget local, SessionIdentifier remote, AuthorityConnectorParameters p) : base(local, p)
		{
			_local    = local;
			_remote   = remote;
		}

		public override string URI
		{
			get
			{
				return $"quasadex:routing:target:2198:{_remote}";
			}
		}

		public override object Transact(object m)
		{
			var request = CreateRequest(m);

			// Replaces any recipients with only the remote session, so the local target routes the
			// request there.
			request.Recipients = new [] { _remote };

			var response = (CommandResult)_local.Execute(request);

			m = ExtractResponse(response);

			return m;
		}

		private SessionIdentifier _remote;
		private IExecutionTarget  _local;
	}
}
