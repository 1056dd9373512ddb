using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

using Security.Interfaces;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// Serves the AUTHORITY CERTIFICATE REQUEST a remote authority connector sends: the first
	/// message of a request opens a protocol session on the authority that runs on this target
	/// for the selector's domain and is given a request identifier; the messages that follow name
	/// that identifier and go to the same session, until the session is ready or failed.
	/// </summary>
	internal class AuthorityCertificateRequestOperation : AuthorityOperationBase
	{
		/// <summary>
		/// Open request sessions by request identifier; requests of one interaction may arrive in
		/// different execution contexts.
		/// </summary>
		private static readonly Dictionary<string, ISecurityProtocolTerminal> _sessions = new Dictionary<string, ISecurityProtocolTerminal>();

		private AuthorityCertificateRequestCommand _node;

		public AuthorityCertificateRequestOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}

		public AuthorityCertificateRequestOperation WithNode(AuthorityCertificateRequestCommand node)
		{
			_node = node;
			return this;
		}

		public AuthorityCertificateRequestResult Execute()
		{
			var verbose = ShowVerbose;
			var l = Log.CreateDebug().WithHeader("M2176-20: authority certificate request ...");
			var result = new AuthorityCertificateRequestResult { Interaction = _node.Interaction };

			CreateJournal();
			try
			{
				ISecurityProtocolTerminal session;
				var id = _node.CertReqID;

				Journal.Write("Interaction", _node.Interaction);
				Journal.Write("Selector", _node.Selector);

				if (id == null)
				{
					var selector = _node.Selector == null ? null : ExpressionConverter.ConvertToString(EC, _node.Selector);
					var authority = SelectLocalAuthority(selector);

					session = authority.CreateSession(EC.GetActingPrincipal(), new AuthoritySessionOptions { RequestingContext = EC });
					id = SessionIdentifier.CreateRandom().Data.ToBase32();
					lock (_sessions) _sessions.Add(id, session);
					Journal.Write("Authority", authority);
				}
				else
				{
					lock (_sessions)
					{
						if (!_sessions.TryGetValue(id, out session))
						{
							throw new ArgumentException("E2176-21: certificate request " + id.Quote() + " is not open.");
						}
					}
				}
				Journal.Write("CertReqID", id);

				try
				{
					result.Data = (byte[])session.Process(_node.Data);
				}
				finally
				{
					// A session that ended, well or not, takes no further messages.
					if (session.Disposition == SecurityProtocolDisposition.ready || session.Disposition == SecurityProtocolDisposition.error)
					{
						lock (_sessions) _sessions.Remove(id);
						session.Dispose();
					}
				}
				result.CertReqID = id;

				l = l.WithHeader("M2176-20: authority certificate request {0} [{1}].", id, session.Disposition);
			}
			catch (Exception x)
			{
				verbose = true;
				l = l.WithSeverity(LogSeverity.Error).WithHeader("E2176-22: authority certificate request failed:\n{0}", x.ToSummaryString()).WithExceptionData(x);
				throw;
			}
			finally
			{
				EndJournal(l, verbose);
			}
			return result;
		}
	}
}
