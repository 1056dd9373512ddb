using System;

using Common;

using QUASADEX.Commands.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Implementation.AuthorityHandle;

namespace QUASADEX.Security.Operations
{
	/// <summary>
	/// AUTHORITY BIND: the authority this target runs for its platform domain takes on a further
	/// domain, so it accepts subscribers of that domain and answers for its authority service.
	/// </summary>
	internal class AuthorityBindOperation : AuthorityOperationBase
	{
		private AuthorityBindCommand _node;

		public AuthorityBindOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}

		public AuthorityBindOperation WithNode(AuthorityBindCommand node)
		{
			_node = node;
			return this;
		}

		public void Execute()
		{
			var verbose = ShowVerbose;
			var l = Log.CreateDebug().WithHeader("M2174-41: authority bind ...");

			CreateJournal();
			try
			{
				var domain = ExpressionConverter.ConvertToString(EC, _node.Domain ?? throw new ArgumentException("E2174-42: authority bind requires a domain."));

				if (_node.Location != null)
				{
					// No transfer provider protocol is written; the domain trust cannot be taken
					// over from another place.
					throw new NotSupportedException("E2174-44: authority bind trust transfer from [" + _node.Location + "] is not supported.");
				}

				var authority = (AuthorityHandle00Abstract)SelectLocalAuthority(null);

				Journal.Write("Authority", authority);
				Journal.Write("Domain", domain);

				authority.AddSuffix(domain);

				l = l.WithHeader("M2174-41: authority [{0}] bound domain {1}.", authority, domain.Quote());
			}
			catch (Exception x)
			{
				verbose = true;
				l = l.WithSeverity(LogSeverity.Error).WithHeader("E2174-45: authority bind failed:\n{0}", x.ToSummaryString()).WithExceptionData(x);
				throw;
			}
			finally
			{
				EndJournal(l, verbose);
			}
		}
	}
}
